// Stand-in for the EZ GUI plug-in: UIPanelBase, a group of controls brought in and dismissed with
// transitions. A transition ends at once: bringing in first activates the panel, the transition's
// end delegates run, a dismissed panel is then deactivated (when deactivateAllOnDismiss), and the
// temporary delegates run last.
using UnityEngine;

public abstract class UIPanelBase : MonoBehaviour
{
	public delegate void TransitionCompleteDelegate(UIPanelBase panel, EZTransition transition);

	public bool deactivateAllOnDismiss = true;

	protected EZTransition[] transitions;
	protected EZTransition prevTransition;
	protected TransitionCompleteDelegate tempTransCompleteDel;

	public bool IsTransitioning
	{
		get { return prevTransition != null && prevTransition.IsRunning(); }
	}

	public EZTransition GetTransition(UIPanelManager.SHOW_MODE mode)
	{
		if (transitions == null)
		{
			transitions = new EZTransition[4];
			for (int i = 0; i < transitions.Length; i++)
			{
				transitions[i] = new EZTransition(((UIPanelManager.SHOW_MODE)i).ToString());
			}
		}
		return transitions[(int)mode];
	}

	public virtual void StartTransition(UIPanelManager.SHOW_MODE mode)
	{
		bool dismissing = mode == UIPanelManager.SHOW_MODE.DismissForward || mode == UIPanelManager.SHOW_MODE.DismissBack;
		if (!dismissing)
		{
			gameObject.SetActive(true);
		}
		if (prevTransition != null)
		{
			prevTransition.End();
		}
		prevTransition = GetTransition(mode);
		prevTransition.Start();
		if (dismissing && deactivateAllOnDismiss && prevTransition == GetTransition(mode))
		{
			gameObject.SetActive(false);
		}
		if (tempTransCompleteDel != null)
		{
			TransitionCompleteDelegate del = tempTransCompleteDel;
			tempTransCompleteDel = null;
			del(this, GetTransition(mode));
		}
	}

	public virtual void BringIn()
	{
		StartTransition(UIPanelManager.SHOW_MODE.BringInForward);
	}

	public virtual void BringInImmediate()
	{
		StartTransition(UIPanelManager.SHOW_MODE.BringInForward);
	}

	public virtual void Dismiss()
	{
		StartTransition(UIPanelManager.SHOW_MODE.DismissForward);
	}

	public virtual void DismissImmediate()
	{
		StartTransition(UIPanelManager.SHOW_MODE.DismissForward);
	}

	/// <summary>
	/// Called once, when the next transition ends.
	/// </summary>
	public void AddTempTransitionDelegate(TransitionCompleteDelegate del)
	{
		tempTransCompleteDel += del;
	}
}
