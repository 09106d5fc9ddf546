using UnityEngine;
using Xunit;

public class SteppedUpdateTests : EngineTest
{
	[Fact]
	public void AFunctionRunsEveryNthFrameWithTheTimeGatheredSinceItsLastRun()
	{
		var manager = new GameObject("SteppedUpdateManager").AddComponent<SteppedUpdateManager>();
		var deltas = new System.Collections.Generic.List<float>();
		// A step of 3 means a run every third frame.
		manager.RegisterSteppedUpdate(typeof(SteppedUpdateTests), delta => deltas.Add(delta), 3f);

		Frames(9);

		Assert.Equal(3, deltas.Count);
		// Each run gets the three frames' time: 3 × 1/60 = 0.05 s.
		Assert.Equal(3f / 60f, deltas[1], 4);
	}

	[Fact]
	public void FunctionsSharingAStepAreSpreadAcrossFrames()
	{
		var manager = new GameObject("SteppedUpdateManager").AddComponent<SteppedUpdateManager>();
		var runs = new int[2];
		var perFrame = new System.Collections.Generic.List<int>();
		manager.RegisterSteppedUpdate(typeof(SteppedUpdateTests), delta => runs[0]++, 2f);
		manager.RegisterSteppedUpdate(typeof(SteppedUpdateTests), delta => runs[1]++, 2f);

		for (int i = 0; i < 4; i++)
		{
			int before = runs[0] + runs[1];
			Frames(1);
			perFrame.Add(runs[0] + runs[1] - before);
		}

		// With a step of 2, the two functions take turns, so every frame runs exactly one.
		Assert.Equal(new[] { 1, 1, 1, 1 }, perFrame);
		Assert.Equal(new[] { 2, 2 }, runs);
	}
}
