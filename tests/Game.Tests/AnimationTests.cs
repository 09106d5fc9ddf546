/*
 * Tests the animation components. One test drives the full player prefab from BotArena through
 * running and a weapon switch. The others build small trees with Tree and Link and step frames to
 * check blending, each transition condition, and an interrupted blend. The last two check
 * PausableAnimation and AnimationBlend on a bare Animation made by Clips. The paired Frames calls
 * bracket each transition: the state is checked just before it may fire and again one frame later.
 */
using UnityEngine;
using Xunit;

public class AnimationTests : EngineTest
{
	[Fact]
	public void PlayerAnimationRunsTheCharacterAndShowsANewWeaponAfterTheSwitchAnimation()
	{
		// One bot spawns at the first node; the nodes lie 6 units apart along x and end at the end
		// switch, so the bot has a path to run.
		BotArena.Level(1, new Vector3(1f, 0f, 0f));
		BotArena.NodeMap(new Vector3(1f, 0f, 0f), new Vector3(7f, 0f, 0f), new Vector3(13f, 0f, 0f), new Vector3(19f, 0f, 0f));
		new GameObject("EndSwitch").AddComponent<EndSwitch>().transform.position = new Vector3(19f, 0f, 0f);
		Player player = BotArena.SpawnBots()[0];
		Animation clips = player.GetComponentInChildren<Animation>();
		AnimationTree tree = player.GetComponentInChildren<AnimationTree>();
		// The hand models follow the weapon index: Hand model0 belongs to the starting weapon and
		// Hand model1 to the shotgun.
		Renderer[] hands = { player.transform.Find("Model/Root/Spine/Hand model0").renderer, player.transform.Find("Model/Root/Spine/Hand model1").renderer };
		Weapon shotgun = player.inventory.GetWeaponFromIndex(1);

		Assert.True(BotArena.RunUntil(() => player.GetComponent<PlayerMovement>().velocity.magnitude > 5f, 60));
		// The condition is always false, so this just runs two more frames to let the locomotion
		// blend settle; its result is ignored.
		BotArena.RunUntil(() => false, 2);
		Assert.Equal(1f, clips["Run"].weight, 3);
		Assert.False(clips["Idle"].enabled);

		player.inventory.UnlockWeapon(shotgun);
		player.inventory.GiveAmmo(shotgun, 10);
		player.playerWeapon.SwitchToWeapon(shotgun);
		Assert.True(BotArena.RunUntil(() => player.currentWeapon == shotgun, 60));
		// The weapon has already changed while the old hand model still shows and the new one is
		// hidden.
		Assert.True(hands[0].enabled && !hands[1].enabled);
		Assert.True(BotArena.RunUntil(() => tree.m_states[1].Current, 2));
		// The shotgun's hand model turns on only some frames into the Switch state, and the old
		// one is off by then.
		Assert.True(BotArena.RunUntil(() => hands[1].enabled, 30));
		Assert.False(hands[0].enabled);
		// The tree's currentWeapon variable now holds 1, the shotgun's index.
		Assert.Equal(1f, tree.ControlVariables.GetValue("currentWeapon"));
		// The Switch clip's loop condition returns the tree to Locomotion, state 0.
		Assert.True(BotArena.RunUntil(() => tree.m_states[0].Current, 30));
	}

	/// <summary>
	/// A character whose tree has one state a name, each playing its own clip of half a second.
	/// </summary>
	static AnimationTree Tree(params string[] names)
	{
		var character = new GameObject("Character");
		var animation = character.AddComponent<Animation>();
		var tree = character.AddComponent<AnimationTree>();
		foreach (string name in names)
		{
			// Every clip is 0.5 s long and is named after its state, and states go into the list
			// in the order of names, so a state's index is its name's position.
			animation.AddClip(BotArena.Clip(0.5f), name);
			var state = new AT_State();
			state.m_children.Add(new AT_Animation { m_animationName = name });
			tree.m_states.Add(state);
		}
		return tree;
	}

	static AT_StateTransition Link(AnimationTree tree, int from, int to, float time, AT_TransitionCondition condition)
	{
		// tree.m_states[from] and [to] must already exist; the transition is returned so a caller
		// can set more on it, as the Sit link below does.
		var transition = new AT_StateTransition(tree.m_states[from], tree.m_states[to]) { m_transitionTime = time };
		transition.AddCondition(condition);
		tree.m_transitions.Add(transition);
		return transition;
	}

	[Fact]
	public void ARequestSentWhileItsStateIsCurrentBlendsIntoTheNextStateOverTheTransitionTime()
	{
		AnimationTree tree = Tree("Idle", "Fire");
		Link(tree, 0, 1, 0.5f, new AT_RequestCondition("WeaponFire"));
		Animation clips = tree.animation;
		// One frame passes first, so the request arrives while Idle is the current state.
		Frames(1);
		tree.SendRequest("WeaponFire");
		Frames(16);

		Assert.True(tree.m_states[1].Current);
		// Mid-blend the two clips share the weight equally, checked to two decimals.
		Assert.Equal(0.5f, clips["Idle"].weight, 2);
		Assert.Equal(0.5f, clips["Fire"].weight, 2);

		Frames(15);

		Assert.Equal(0f, tree.m_states[0].LocalBlendWeight);
		Assert.Equal(1f, tree.m_states[1].LocalBlendWeight);
		// Once the blend ends, the old clip is disabled rather than left at weight 0, and Fire
		// holds all the weight.
		Assert.False(clips["Idle"].enabled);
		Assert.Equal(1f, clips["Fire"].weight);
	}

	[Fact]
	public void TimedLoopProbabilityAndHandedOnRequestConditionsEachFireTheirTransition()
	{
		AnimationTree tree = Tree("Stand", "Turn", "Look", "Sit");
		// A probability of 0 never fires, so although this link is added first, Stand can leave
		// only through the timed link.
		Link(tree, 0, 3, 0.1f, new AT_ProbabilityCondition { m_probability = 0f });
		Link(tree, 0, 1, 0.1f, new AT_TimedCondition { m_targetTime = 0.5f });
		Link(tree, 1, 2, 0.1f, new AT_AnimLoopCondition { animationName = "Turn" });
		AT_StateTransition sit = Link(tree, 2, 3, 0.1f, new AT_ProbabilityCondition { m_probability = 1f });
		// When the blend into Sit ends, the tree sends StandUp, which the link from Sit back to
		// Stand waits for, so Sit lasts only its transition time.
		sit.fireRequestOnTransitionEnd = true;
		sit.transitionEndRequest = "StandUp";
		Link(tree, 3, 0, 0.1f, new AT_RequestCondition("StandUp"));

		Frames(28);
		Assert.True(tree.m_states[0].Current);
		Frames(4);
		Assert.True(tree.m_states[1].Current);
		Frames(28);
		Assert.True(tree.m_states[1].Current);
		// The Turn clip's loop ends here and moves the tree to Look, and one frame later the
		// probability-1 link from Look fires into Sit.
		Frames(1);
		Assert.True(tree.m_states[2].Current);
		Frames(1);
		Assert.True(tree.m_states[3].Current);
		Frames(6);
		Assert.True(tree.m_states[3].Current);
		Frames(1);
		Assert.True(tree.m_states[0].Current);
	}

	[Fact]
	public void ATransitionFiredWhileAnotherStillBlendsEndsWithTheCurrentStateAtFullWeight()
	{
		AnimationTree tree = Tree("Crouch", "Aim", "Throw");
		Link(tree, 0, 1, 0.5f, new AT_RequestCondition("Aim"));
		Link(tree, 1, 2, 0.1f, new AT_RequestCondition("Throw"));
		Link(tree, 2, 0, 0.1f, new AT_AnimLoopCondition { animationName = "Throw" });
		Animation clips = tree.animation;
		Frames(1);
		tree.SendRequest("Aim");
		Frames(6);
		// Throw is requested while the 0.5 s blend from Crouch to Aim is still under way.
		tree.SendRequest("Throw");
		Frames(30);

		Assert.True(tree.m_states[2].Current);
		Assert.Equal(1f, clips["Throw"].weight, 3);
		// The interrupted blend leaves no weight behind: Crouch and Aim are both disabled and
		// Throw holds full weight.
		Assert.False(clips["Crouch"].enabled || clips["Aim"].enabled);

		Frames(30);

		// Throw's loop condition brings the tree back to Crouch, which again ends alone at full
		// weight.
		Assert.True(tree.m_states[0].Current);
		Assert.Equal(1f, clips["Crouch"].weight, 3);
		Assert.False(clips["Aim"].enabled || clips["Throw"].enabled);
	}

	static Animation Clips(params string[] names)
	{
		// Bare clips of 1 s each on an object with no tree, for the components that drive an
		// Animation directly.
		var animation = new GameObject("Prop").AddComponent<Animation>();
		foreach (string name in names)
		{
			animation.AddClip(BotArena.Clip(1f), name);
		}
		return animation;
	}

	[Fact]
	public void PausableAnimationPlaysItsClipsAtTheirSpeedTimesTheGameTimeScale()
	{
		Animation animation = Clips("Spin", "Hover");
		var pausable = animation.gameObject.AddComponent<PausableAnimation>();
		pausable.SetSpeed("Spin", 2f);
		// Missing has no clip, and GetSpeed below still reads 1 for it, so the speed set here is
		// not kept.
		pausable.SetSpeed("Missing", 3f);
		GameTime.timeScale = 0.5f;
		Frames(1);
		// The time scale is put back before the asserts so a failing assert cannot leave it at 0.5
		// for later tests; the speeds were already set during the frame.
		GameTime.timeScale = 1f;

		// Spin's own speed of 2 times the time scale of 0.5 gives 1, and Hover's default of 1
		// gives 0.5.
		Assert.Equal(1f, animation["Spin"].speed);
		Assert.Equal(0.5f, animation["Hover"].speed);
		Assert.Equal(1f, pausable.GetSpeed("Missing"));
	}

	[Fact]
	public void AnimationBlendPlaysTheFirstClipAndLaysTheOthersOnTopAdditively()
	{
		Animation animation = Clips("Idle", "Breathe", "Blink");
		animation.gameObject.AddComponent<AnimationBlend>();
		Frames(1);

		Assert.Equal(AnimationBlendMode.Blend, animation["Idle"].blendMode);
		Assert.Equal(AnimationBlendMode.Additive, animation["Blink"].blendMode);
		// The mode of Breathe is not checked; all three clips play at once.
		Assert.True(animation["Idle"].enabled && animation["Breathe"].enabled && animation["Blink"].enabled);
	}
}
