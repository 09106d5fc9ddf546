// Stand-in for the EZ GUI plug-in: UIPanelManager, which brings panels in and out; the scripts
// use its SHOW_MODE to pick a panel's transition.
using UnityEngine;

public class UIPanelManager : MonoBehaviour
{
	public enum SHOW_MODE
	{
		BringInForward,
		BringInBack,
		DismissForward,
		DismissBack
	}
}
