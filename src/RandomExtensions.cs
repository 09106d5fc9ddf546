public static class RandomExtensions
{
	/// <summary>
	/// True or false, each with even odds.
	/// </summary>
	public static bool CoinToss(this UnityEngine.Random random)
	{
		return UnityEngine.Random.value < 0.5f;
	}
}
