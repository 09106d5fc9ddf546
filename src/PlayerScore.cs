/// <summary>
/// One player's score for the current level or match, kept by ScoreController.
/// </summary>
public class PlayerScore
{
	public PlayerInfo playerInfo { get; private set; }

	public int frags;
	public int deaths;
	public int enemiesKilled;
	public int itemsFound;
	public int secretsFound;
	public int maxCombo;
	public int maxMultiKill;

	public PlayerScore(PlayerInfo playerInfo)
	{
		this.playerInfo = playerInfo;
	}

	public void Reset()
	{
		frags = 0;
		deaths = 0;
		enemiesKilled = 0;
		itemsFound = 0;
		secretsFound = 0;
		maxCombo = 0;
		maxMultiKill = 0;
	}
}
