// Stand-in for the Unity engine: Input, holding the state that the host or a test sets.
namespace UnityEngine
{
	public static partial class Input
	{
		internal static void Reset() { }
	}
}
