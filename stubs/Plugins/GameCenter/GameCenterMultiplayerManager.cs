// Stand-in for the Game Center multiplayer plug-in: GameCenterMultiplayerManager, the events by
// which the plug-in reports sign-in, matchmaking and match players. Here only failures are
// reported: sign-in is refused, so no match is ever found and no player ever connects.
using System;

public static class GameCenterMultiplayerManager
{
	public static event Action playerAuthenticatedEvent;
	public static event Action<string> playerFailedToAuthenticateEvent;
	public static event Action matchmakerCancelledEvent;
	public static event Action<string> matchmakerFailedEvent;
	public static event Action<int> matchmakerFoundMatchEvent;
	public static event Action<string> playerConnectedEvent;
	public static event Action<string> playerDisconnectedEvent;
	public static event Action<string> addPlayersFailedEvent;

	internal static void FailedToAuthenticate(string error)
	{
		if (playerFailedToAuthenticateEvent != null)
		{
			playerFailedToAuthenticateEvent(error);
		}
	}

	internal static void MatchmakerFailed(string error)
	{
		if (matchmakerFailedEvent != null)
		{
			matchmakerFailedEvent(error);
		}
	}

	internal static void AddPlayersFailed(string error)
	{
		if (addPlayersFailedEvent != null)
		{
			addPlayersFailedEvent(error);
		}
	}
}
