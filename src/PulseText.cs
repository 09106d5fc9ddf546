/*
 * Shows text as a brief pulse on a main panel and a matching shadow panel. Awake clears both texts
 * and hooks each panel's bring-in transition so that the panel dismisses itself as soon as it has
 * come in. Awake must therefore run before Pulse. Pulse ends any running transitions, sets the
 * scale and fade time, writes the text, then brings both panels in.
 */
using UnityEngine;

public class PulseText : MonoBehaviour {
	
	private SpriteText _text;
	
	[SerializeField]
	private UIPanel _panel;
	
	private SpriteText _shadowText;
	
	[SerializeField]
	private UIPanel _shadowPanel;
	
	void Awake()
	{
		_text = _panel.GetComponentInChildren<SpriteText>();
		_shadowText = _shadowPanel.GetComponentInChildren<SpriteText>();
		
		_text.Text = string.Empty;
		_shadowText.Text = string.Empty;
		
		_panel.GetTransition(UIPanelManager.SHOW_MODE.BringInForward).AddTransitionEndDelegate(
			delegate(EZTransition transition) { _panel.Dismiss(); }
		);
		
		_shadowPanel.GetTransition(UIPanelManager.SHOW_MODE.BringInForward).AddTransitionEndDelegate(
			delegate(EZTransition transition) { _shadowPanel.Dismiss(); }
		);
	}
	
	public void Pulse(string text, float amount, float fadeTime)
	{
		// Ending both transitions on both panels first means a new pulse restarts cleanly instead
		// of blending with one still in progress.
		_panel.GetTransition(UIPanelManager.SHOW_MODE.BringInForward).End();
		_panel.GetTransition(UIPanelManager.SHOW_MODE.DismissForward).End();
		_shadowPanel.GetTransition(UIPanelManager.SHOW_MODE.BringInForward).End();
		_shadowPanel.GetTransition(UIPanelManager.SHOW_MODE.DismissForward).End();
		
		// The first animation parameter of bring-in is set to twice the amount on both panels. An
		// amount of 0.5 gives (1, 1). The Vector3 is narrowed to a Vector2, so z is dropped.
		_panel.GetTransition(UIPanelManager.SHOW_MODE.BringInForward).animParams[0].vec2 = Vector3.one * 2f * amount;
		_shadowPanel.GetTransition(UIPanelManager.SHOW_MODE.BringInForward).animParams[0].vec2 = Vector3.one * 2f * amount;
		// Only the main panel's dismiss duration takes fadeTime; the shadow panel keeps its own
		// setting.
		_panel.GetTransition(UIPanelManager.SHOW_MODE.DismissForward).animParams[1].duration = fadeTime;
		
		// The main text's localized flag decides whether both texts get the value as a
		// localization tag or as literal text.
		if(_text.localized) {
			_text.LocalizedTag = text;
			_shadowText.LocalizedTag = text;
		} else {
			_text.Text = text;
			_shadowText.Text = text;
		}
		
		_panel.BringIn();
		_shadowPanel.BringIn();
	}
}
