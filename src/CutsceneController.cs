using UnityEngine;
using System.Collections;

/// <summary>
/// Runs a cutscene level: after the cutscene's length the credits roll, if the scene has them, and
/// their end (CreditsFinished from CreditsScroller) or the cutscene's own end leads to the title
/// screen. Skipping stops it where it is and leaves what comes next to the caller.
/// </summary>
public class CutsceneController : SingletonBehaviour<CutsceneController>
{
	[SerializeField] private float _cutsceneLength = 30f;
	[SerializeField] private CreditsScroller _credits;

	private bool _finished;

	private IEnumerator Start()
	{
		yield return new WaitForSeconds(_cutsceneLength);

		if(_credits != null)
		{
			_credits.ShowCredits();
		}
		else
		{
			Finish();
		}
	}

	public void SkipCutscene()
	{
		_finished = true;
		StopAllCoroutines();

		if(_credits != null)
		{
			_credits.HideCredits();
		}
	}

	private void CreditsFinished()
	{
		Finish();
	}

	private void Finish()
	{
		if(_finished)
		{
			return;
		}

		_finished = true;
		MenuManagerFactory.instance.GetMenuManager().gameStarter.LoadTitleScreen();
	}
}
