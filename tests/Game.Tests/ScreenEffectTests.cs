using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class ScreenEffectTests : EngineTest
{
	ScreenEffects effects;
	ScreenMelt melt;

	Material colourBalance { get { return PrefabFields.Get<Material>(effects, "_colourBalanceMaterial"); } }

	/// <summary>The save data and quality objects the framework holds, and a player camera as its prefab has it.</summary>
	void BuildPlayerCamera(int savedQuality = 1)
	{
		// The quality level is saved before the framework objects are created, so they find the
		// level given here.
		Framework.SaveSystem.SaveGameData(59, new GlobalSaveData { quality = savedQuality });
		new GameObject("GameSession").AddComponent<GameSession>();
		new GameObject("SaveGameManager").AddComponent<SaveGameManager>();
		var quality = new GameObject("QualityController").AddComponent<QualityController>();
		// Only index 1 has a custom draw distance of 60 and fog turned off, which the quality test
		// expects.
		PrefabFields.Set(quality, "_customSettings", new[] { new QualityController.CustomSettings(), new QualityController.CustomSettings { drawDistance = 60f, enableFog = false }, new QualityController.CustomSettings() });
		var go = EngineHost.NewPrefab("PlayerCamera");
		go.AddComponent<Camera>();
		effects = go.AddComponent<ScreenEffects>();
		PrefabFields.Set(effects, "_colourBalanceMaterial", PrefabFields.Blank("ColourBalance"));
		effects.additionalCameras = new List<Camera>();
		melt = go.AddComponent<ScreenMelt>();
		PrefabFields.Set(melt, "_screenMeltMaterial", PrefabFields.Blank("ScreenMelt"));
		// The melt stays off until PerformMelt turns it on.
		melt.enabled = false;
		go.AddComponent<MutantOutlineEffect>();
		go.AddComponent<CoopDisplayEffect>();
		PrefabFields.Set(go.AddComponent<CheapBloom>(), "_bloomMaterial", PrefabFields.Blank("Bloom"));
		var sprite = EngineHost.NewPrefab("ColourBalanceSprite");
		sprite.AddComponent<MeshRenderer>().sharedMaterial = PrefabFields.Blank("ColourBalanceSprite");
		sprite.AddComponent<OnlyDisplayOnCamera>();
		PrefabFields.Set(go.AddComponent<ScreenEffectsFallback>(), "_colourBalanceFallbackSpritePrefab", sprite);
		// The tests work on an instance rather than the prefab, so effects and melt are pointed at
		// the copy. The three frames let its start-up run.
		effects = ((GameObject)Object.Instantiate(go)).GetComponent<ScreenEffects>();
		melt = effects.GetComponent<ScreenMelt>();
		Frames(3);
	}

	[Fact]
	public void TheCameraTakesBrightnessHealthTheMutantLookAndTheDeathMelt()
	{
		BuildPlayerCamera();
		Assert.Equal(1.4f, colourBalance.GetFloat("_Brightness"));
		Assert.Equal(200f, effects.camera.farClipPlane);
		Assert.NotNull(PrefabFields.Get<Material>(effects.GetComponent<CheapBloom>(), "_bloomMaterial").GetTexture("_BloomTex"));

		effects.saturation = 0.4f;
		Assert.Equal(0.4f, colourBalance.GetFloat("_Saturation"));

		effects.SetMutant(true);
		// 65 frames are enough for the mutant look to reach its full values.
		Frames(65);
		Assert.Equal(1f, colourBalance.GetFloat("_Mutant"));
		Assert.Equal(0.5f, colourBalance.GetFloat("_Brightness"));
		Assert.Equal(2f, colourBalance.GetFloat("_Saturation"));

		melt.PerformMelt();
		Assert.True(melt.enabled);
		Assert.True(EngineHost.RunUntil(() => !melt.enabled, 120));
		Assert.True(PrefabFields.Get<Material>(melt, "_screenMeltMaterial").GetFloat("_MeltAmount") > 0.9f);
	}

	[Fact]
	public void TheMutantLookFadesOutTowardsTheNormalPictureAndEndsThere()
	{
		BuildPlayerCamera();
		effects.saturation = 0.4f;
		effects.SetMutant(true);
		Frames(65);

		effects.SetMutant(false);
		// 15 frames into the fade, the values sit between the mutant ones (0.5, 2) and the normal
		// ones (1.4, 0.4).
		Frames(15);
		Assert.InRange(colourBalance.GetFloat("_Brightness"), 0.5f, 0.95f);
		Assert.InRange(colourBalance.GetFloat("_Saturation"), 1.2f, 2f);
		Frames(50);
		Assert.Equal(0f, colourBalance.GetFloat("_Mutant"));
		Assert.Equal(1.4f, colourBalance.GetFloat("_Brightness"));
		Assert.Equal(0.4f, colourBalance.GetFloat("_Saturation"));
	}

	[Fact]
	public void EachQualityLevelSetsShaderDetailPhysicsStepDrawDistanceAndTheEffectsUsed()
	{
		PhoneBuild();
		BuildPlayerCamera(savedQuality: 0);
		var fancy = new GameObject("Fancy");
		// The object is inactive while the required level is set, so the component does not wake
		// before it has one.
		fancy.SetActive(false);
		fancy.AddComponent<RequiresQuality>().requiredQualityLevel = 2;
		fancy.SetActive(true);
		Frames(1);

		Assert.Equal(1, QualitySettings.GetQualityLevel());
		Assert.Equal(200, Shader.globalMaximumLOD);
		Assert.Equal(1f / 30f, Time.fixedDeltaTime);
		Assert.Equal(60f, effects.camera.farClipPlane);
		Assert.False(RenderSettings.fog);
		Assert.False(fancy.activeSelf);
		// At this quality the screen effects are off, and the fallback sprite carries the colour
		// balance, brightness 1.4 included.
		Assert.False(effects.enabled);
		var sprite = effects.GetComponentInChildren<OnlyDisplayOnCamera>();
		Assert.True(sprite.renderer.enabled);
		Assert.Same(effects.camera, sprite.targetCamera);
		Assert.Equal(1.4f, sprite.renderer.material.GetFloat("_Brightness"));

		QualityController.instance.SetQuality(3);
		Frames(1);
		Assert.Equal(300, Shader.globalMaximumLOD);
		Assert.Equal(0.02f, Time.fixedDeltaTime);
		Assert.Equal(200f, effects.camera.farClipPlane);
		Assert.True(effects.enabled);
		Assert.False(sprite.renderer.enabled);
	}

	[Fact]
	public void ADissolvedOutObjectStaysInvisibleAndDissolvingInPutsItsOwnMaterialsBack()
	{
		var skin = PrefabFields.Blank("Skin");
		var body = new GameObject("Body").AddComponent<MeshRenderer>();
		var head = new GameObject("Head").AddComponent<MeshRenderer>();
		body.sharedMaterial = head.sharedMaterial = skin;
		var dissolve = new GameObject("Player").AddComponent<DissolveEffect>();
		PrefabFields.Set(dissolve, "_targetRenderers", new Renderer[] { body, head });

		dissolve.DissolveOut();
		// DissolveOut gives every target renderer one shared copy of the material.
		Material copy = body.sharedMaterial;
		Assert.Same(copy, head.sharedMaterial);
		Assert.Equal(1f, copy.GetFloat("_Dissolve"));
		Frames(70);
		Assert.Equal(0f, copy.GetFloat("_Dissolve"));
		Assert.Same(copy, body.sharedMaterial);

		dissolve.DissolveIn();
		Frames(70);
		Assert.Equal(1f, copy.GetFloat("_Dissolve"));
		// DissolveIn puts back each renderer's own material, not the copy.
		Assert.Same(skin, body.sharedMaterial);
		Assert.Same(skin, head.sharedMaterial);
	}

	[Fact]
	public void RandomizingSwapsANominatedMaterialOnEveryRendererPastAnEmptySlot()
	{
		var stone = PrefabFields.Blank("Stone");
		var moss = PrefabFields.Blank("Moss");
		var wall = new GameObject("Wall");
		var first = PlayWorld.Child<MeshRenderer>(wall, "First");
		var second = PlayWorld.Child<MeshRenderer>(wall, "Second");
		// The empty first slot must be passed over, and the slot after it still swapped.
		first.sharedMaterials = new Material[] { null, stone };
		second.sharedMaterial = stone;
		var randomize = wall.AddComponent<RandomizeMaterials>();
		// With the source's weight at zero, moss is the only possible pick, so the result is the
		// same on every run.
		var mossOnly = new RandomizeMaterials.MaterialAliasSet { sourceMaterial = stone, sourceWeight = 0f };
		mossOnly.aliases = new[] { new RandomizeMaterials.MaterialAlias { replacementMaterial = moss } };
		PrefabFields.Set(randomize, "_aliasSets", new[] { mossOnly });

		randomize.Randomize();
		Assert.Same(moss, first.sharedMaterials[1]);
		Assert.Same(moss, second.sharedMaterial);
	}

	[Fact]
	public void AScrollingMaterialMovesEachFrameAndIsDroppedWithItsLastUser()
	{
		var lava = PrefabFields.Blank("Lava");
		var floor = new GameObject("Floor").AddComponent<MeshRenderer>();
		floor.sharedMaterial = lava;
		var scroll = new GameObject("LavaScroll").AddComponent<UVAnimationEffect>();
		PrefabFields.Set(scroll, "_animationType", UVAnimationManager.AnimationType.Scroll);
		PrefabFields.Set(scroll, "_frameOffset", new Vector2(0.75f, 0f));
		PrefabFields.Set(scroll, "_targetMaterial", lava);

		Frames(60);
		Material animated = floor.sharedMaterial;
		Assert.NotSame(lava, animated);
		// Offsets wrap past 1, so an x near 0.75 reads about 0.1 thirty frames later.
		Assert.InRange(animated.GetTextureOffset("_MainTex").x, 0.7f, 0.76f);
		Frames(30);
		Assert.InRange(animated.GetTextureOffset("_MainTex").x, 0.1f, 0.15f);

		// DestroyImmediate removes the user now rather than at the end of the frame, so the check
		// below sees it gone.
		Object.DestroyImmediate(scroll.gameObject);
		Assert.Null(UVAnimationManager.instance.GetAnimatedMaterial(lava));
	}
}
