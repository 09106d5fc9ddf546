/*
 * Tests start-up: Starter loads MainMenu within ten frames, records the screen size and sets the
 * target frame rate; FrameworkObject keeps a single instance; and queued memory purges wait until
 * the fifth request.
 */
using UnityEngine;
using Xunit;

public class BootTests : EngineTest
{
	[Fact]
	public void StarterLoadsTheMainMenuAndTheFrameworkObjectOutlivesIt()
	{
		// The size is set before Starter is created so that Starter records these values.
		Screen.width = 800;
		Screen.height = 480;
		var starter = new GameObject("Starter").AddComponent<Starter>();
		var framework = new GameObject("FrameworkObject").AddComponent<FrameworkObject>();

		Assert.True(EngineHost.RunUntil(() => Application.loadedLevelName == "MainMenu", 10));

		Assert.Equal(800, Starter.nativeScreenWidth);
		Assert.Equal(480, Starter.nativeScreenHeight);
		// Unity's overloaded == treats a destroyed object as null, so these checks show both
		// objects lived through the level load.
		Assert.True(starter != null);
		Assert.True(framework != null);
		Assert.Same(framework, FrameworkObject.instance);
		Assert.Equal(60, Application.targetFrameRate);
	}

	[Fact]
	public void ASecondFrameworkObjectRemovesItselfAndTheFirstStays()
	{
		var first = new GameObject("FrameworkObject").AddComponent<FrameworkObject>();
		var second = new GameObject("FrameworkObject").AddComponent<FrameworkObject>();

		// The duplicate has destroyed itself at once, within AddComponent.
		Assert.True(second == null);
		Assert.True(first != null);
		Assert.Same(first, FrameworkObject.instance);
	}

	[Fact]
	public void TheFifthQueuedPurgePurgesAtOnce()
	{
		new GameObject("FrameworkObject").AddComponent<FrameworkObject>();
		var purges = 0;
		// A purge is counted by its log line.
		Application.RegisterLogCallback((text, stack, type) => { if (text == "Unloading unused assets...") purges++; });

		for (int i = 0; i < 4; i++)
		{
			FrameworkObject.QueueMemoryPurge();
		}
		Assert.Equal(0, purges);

		FrameworkObject.QueueMemoryPurge();
		Assert.Equal(1, purges);

		// The purge reset the queue, so nothing is left for PurgeIfQueued.
		FrameworkObject.PurgeIfQueued();
		Assert.Equal(1, purges);
		// The callback is static, so it is removed to keep it out of later tests.
		Application.RegisterLogCallback(null);
	}
}
