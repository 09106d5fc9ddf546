public static class RandomExtensions
{
	/// <summary>
	/// True or false, each half the time.
	/// </summary>
	public static bool CoinToss(this UnityEngine.Random random)
	{
		return UnityEngine.Random.value < 0.5f;
	}
}
