/// <summary>
/// The routines that outlive their starters (CoroutineUtils' timed callbacks and waits) all run
/// on the CoroutineUtils object; killing them keeps an old level's callbacks out of the next.
/// </summary>
public static class Routine
{
	public static void KillAllRoutines()
	{
		if (CoroutineUtils.hasInstance)
		{
			CoroutineUtils.instance.StopAllCoroutines();
		}
	}
}
