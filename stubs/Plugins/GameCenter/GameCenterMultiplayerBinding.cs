// Stand-in for the Game Center multiplayer plug-in: GameCenterMultiplayerBinding, the calls into
// Game Center's matchmaking. The local player is never signed in: authenticating, finding a match
// and adding players fail at once through GameCenterMultiplayerManager's events; there is no match,
// so no peer is connected and messages reach no one.
using UnityEngine;

public static class GameCenterMultiplayerBinding
{
	public const string NotAuthenticated = "The local player is not signed in to Game Center";

	public static bool isPlayerAuthenticated()
	{
		return false;
	}

	public static void authenticateLocalPlayer()
	{
		GameCenterMultiplayerManager.FailedToAuthenticate(NotAuthenticated);
	}

	public static void findMatchProgrammatically(int minPlayers, int maxPlayers)
	{
		GameCenterMultiplayerManager.MatchmakerFailed(NotAuthenticated);
	}

	public static void showMatchmakerWithMinMaxPlayers(int minPlayers, int maxPlayers)
	{
		GameCenterMultiplayerManager.MatchmakerFailed(NotAuthenticated);
	}

	public static void addPlayersToCurrentMatch(string[] playerIds)
	{
		GameCenterMultiplayerManager.AddPlayersFailed("Not in a match");
	}

	public static string[] getAllConnectedPlayerIds()
	{
		return new string[0];
	}

	public static void sendRawMessageToPeers(string[] playerIds, string gameObjectName, string methodName, byte[] data, bool reliable)
	{
		Debug.LogWarning("Game Center: not in a match, " + methodName + " reaches no peer");
	}

	public static void sendMessageToAllPeers(string gameObjectName, string methodName, string param, bool reliable)
	{
		Debug.LogWarning("Game Center: not in a match, " + methodName + " reaches no peer");
	}

	/// <summary>
	/// There is no match to leave or request to cancel.
	/// </summary>
	public static void disconnectFromMatch()
	{
	}

	public static void cancelProgrammaticMatchRequest()
	{
	}
}
