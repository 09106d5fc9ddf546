using UnityEngine;
using Xunit;

public class AnimationTests : EngineTest
{
	[Fact]
	public void PlayerAnimationRunsTheCharacterAndShowsANewWeaponAfterTheSwitchAnimation()
	{
		BotArena.Level(1, new Vector3(1f, 0f, 0f));
		BotArena.NodeMap(new Vector3(1f, 0f, 0f), new Vector3(7f, 0f, 0f), new Vector3(13f, 0f, 0f), new Vector3(19f, 0f, 0f));
		new GameObject("EndSwitch").AddComponent<EndSwitch>().transform.position = new Vector3(19f, 0f, 0f);
		Player player = BotArena.SpawnBots()[0];
		Animation clips = player.GetComponentInChildren<Animation>();
		AnimationTree tree = player.GetComponentInChildren<AnimationTree>();
		Renderer[] hands = { player.transform.Find("Model/Root/Spine/Hand model0").renderer, player.transform.Find("Model/Root/Spine/Hand model1").renderer };
		Weapon shotgun = player.inventory.GetWeaponFromIndex(1);

		Assert.True(BotArena.RunUntil(() => player.GetComponent<PlayerMovement>().velocity.magnitude > 5f, 60));
		BotArena.RunUntil(() => false, 2);
		Assert.Equal(1f, clips["Run"].weight, 3);
		Assert.False(clips["Idle"].enabled);

		player.inventory.UnlockWeapon(shotgun);
		player.inventory.GiveAmmo(shotgun, 10);
		player.playerWeapon.SwitchToWeapon(shotgun);
		Assert.True(BotArena.RunUntil(() => player.currentWeapon == shotgun, 60));
		Assert.True(hands[0].enabled && !hands[1].enabled);
		Assert.True(BotArena.RunUntil(() => tree.m_states[1].Current, 2));
		Assert.True(BotArena.RunUntil(() => hands[1].enabled, 30));
		Assert.False(hands[0].enabled);
		Assert.Equal(1f, tree.ControlVariables.GetValue("currentWeapon"));
		Assert.True(BotArena.RunUntil(() => tree.m_states[0].Current, 30));
	}
}
