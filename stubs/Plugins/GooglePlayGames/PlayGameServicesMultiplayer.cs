// Stand-in for the Google Play game services plug-in's real-time multiplayer API (rooms of
// participants exchanging byte messages). With no signed-in player no room is ever made: every
// request to make or join one answers roomConnectedEvent(false), and there are no participants.
using System;

public static class PlayGameServicesMultiplayer
{
	public static event Action<bool> roomConnectedEvent;
	public static event Action<string[]> peersDisconnectedEvent;
	public static event Action<string, byte[]> messageReceivedEvent;
	public static event Action<string> invitationReceivedEvent;
	public static event Action<string> invitationAcceptedEvent;

	public static void createQuickMatch(int minOpponents, int maxOpponents)
	{
		RefuseRoom();
	}

	public static void showPlayerSelector(int minOpponents, int maxOpponents)
	{
		RefuseRoom();
	}

	public static void showInvitationInbox()
	{
		RefuseRoom();
	}

	public static void acceptInvitation(string invitationId)
	{
		RefuseRoom();
	}

	public static void leaveRoom()
	{
	}

	public static string getLocalParticipantId()
	{
		return string.Empty;
	}

	public static string[] getParticipantIds()
	{
		return new string[0];
	}

	public static void sendMessage(string[] participantIds, byte[] data, bool reliable)
	{
	}

	static void RefuseRoom()
	{
		if (roomConnectedEvent != null)
		{
			roomConnectedEvent(false);
		}
	}
}
