using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class StateMachineTests : EngineTest
{
	enum State { Scores, Loading }

	[Fact]
	public void AStateChangeEndsTheWaitingRoutineAndStartsTheNextStates()
	{
		var fsm = new FSM<State>(State.Scores);
		var entered = new List<string>();
		int loadingRuns = 0;
		// Entry fires once per change, with the old and new state.
		fsm.onStateEnter += (oldState, newState) => entered.Add(oldState + ">" + newState);
		// Like the multiplayer scores screen: it never ends by itself.
		fsm.onStateUpdate[State.Scores] = () => WaitForever();
		fsm.onStateUpdate[State.Loading] = () => Count(() => loadingRuns++);
		CoroutineUtils.instance.StartCoroutine(fsm.UpdateRoutine());

		Frames(3);
		fsm.state = State.Loading;
		Frames(4);

		Assert.Equal(new[] { "Scores>Loading" }, entered);
		// Each Count routine spans one yield, so the four frames after the change hold two runs.
		Assert.Equal(2, loadingRuns);
	}

	[Fact]
	public void RealTimeWaitsRunWhileTheGameIsPaused()
	{
		bool realDone = false, gameDone = false;
		Time.timeScale = 0f;
		CoroutineUtils.AfterRealSecondsCoroutine(0.1f, () => realDone = true);
		CoroutineUtils.AfterSecondsCoroutine(0.1f, () => gameDone = true);

		// 0.1 s is about 6 frames at 1/60 s, well inside the 10 allowed.
		Assert.True(EngineHost.RunUntil(() => realDone, 10));
		Assert.False(gameDone);
	}

	static IEnumerator WaitForever()
	{
		while (true)
		{
			yield return null;
		}
	}

	static IEnumerator Count(System.Action run)
	{
		run();
		yield return null;
	}
}
