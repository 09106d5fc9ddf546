/*
 * Shows one of two elements in a menu title area at a time, a logo or a text heading, and swaps
 * between them with animated transitions. A swap dismisses whichever element is in and brings in
 * the other from the dismiss callback, so the two animations run one after the other. Two flags
 * record which element is brought in. They change when a transition starts, not when it ends, so
 * the transitioning property is the way to tell whether an animation is still running. BringIn
 * takes the heading text from the menu that the menu manager is bringing in.
 */
using UnityEngine;
using System;

public class MenuHeading : Menu
{
    [SerializeField]
    private MenuElementBase _logoElement;
    [SerializeField]
    private MenuElement _headingElement;

    private bool _logoBroughtIn;
    private bool _headingBroughtIn;
    /// <summary>
    /// True until the first SetHeadingText call, which hides the heading object once before any
    /// transition runs.
    /// </summary>
    private bool _atStart = true;

    /// <summary>
    /// When the logo is already brought in, nothing runs and onFinish is not invoked. Otherwise any
    /// heading is dismissed first and the logo comes in from that callback.
    /// </summary>
    public void ShowLogo(System.Action onFinish)
    {
        DebugUtils.Log("ShowLogo (_logoBroughtIn = ", _logoBroughtIn, ")");
        if (_logoBroughtIn == false)
        {
            if (_headingBroughtIn)
            {
                DismissHeading(
                    () =>
                    {
                        BringInLogo(onFinish);
                    }
                    );
            }
            else
            {
                _headingBroughtIn = false;
                BringInLogo(onFinish);
            }
        }
    }

    public bool isLogoOrHeadingTransitioning
    {
        get
        {
            return _logoElement.panelBase.IsTransitioning || _headingElement.panelBase.IsTransitioning;
        }
    }

    public bool isLogoOrHeadingActive
    {
        get
        {
            return isLogoActive || isHeadingActive;
        }
    }

    public bool isLogoActive
    {
        get
        {
            // Counts as active only when the logo object and all its parents are active.
            return _logoElement.gameObject.activeSelf && _logoElement.gameObject.activeInHierarchy;
        }
    }

    public bool isHeadingActive
    {
        get
        {
            return _headingElement.gameObject.activeSelf && _headingElement.gameObject.activeInHierarchy;
        }
    }

    private void BringInLogo(System.Action onFinish)
    {
        DebugUtils.Log("BringInLogo");
        // The flags are set before the animation begins. The heading object is deactivated
        // outright rather than dismissed, so callers dismiss the heading first, as ShowLogo does.
        _logoBroughtIn = true;
        _headingBroughtIn = false;
        _headingElement.gameObject.SetActive(false);
        _logoElement.gameObject.SetActive(true);
        _logoElement.BringIn(onFinish);
    }

    private void BringInHeading(System.Action onFinish)
    {
        DebugUtils.Log("BringInHeading");
        _headingBroughtIn = true;
        _logoBroughtIn = false;
        _headingElement.gameObject.SetActive(true);
        _logoElement.gameObject.SetActive(false);
        _headingElement.BringIn(onFinish);
    }

    private void DismissLogo(System.Action onFinish = null)
    {
        DebugUtils.Log("DismissLogo");
        // The flag clears at once, but the object is only deactivated in the dismiss callback,
        // after the animation ends.
        _logoBroughtIn = false;
        _logoElement.Dismiss(
            () =>
            {
                _logoElement.gameObject.SetActive(false);
                if (onFinish != null)
                    onFinish();
            }
            );
    }

    private void DismissHeading(System.Action onFinish)
    {
        DebugUtils.Log("DismissHeading");
        _headingBroughtIn = false;
        _headingElement.Dismiss(
            () =>
            {
                _headingElement.gameObject.SetActive(false);
                if (onFinish != null)
                    onFinish();
            }
            );
    }

    public override void BringIn(System.Action onFinish)
    {
        gameObject.SetActive(true);
        base.BringIn(
            () =>
            {
                // The heading choice waits for the base transition to finish, so onFinish fires
                // only after both this menu and the logo or heading transition are done.
                SetHeadingTextForMenu(onFinish);
            }
            );
    }

    public void SetHeadingTextForMenu(System.Action onFinish)
    {
        // With no incoming menu, or one flagged hideLogoAndHeading, the title area is cleared.
        // Otherwise the incoming menu's menuName becomes the heading.
        if (menuManager.beingBroughtInMenu == null)
            DismissAll(onFinish);
        else
        {
            if (menuManager.beingBroughtInMenu.hideLogoAndHeading)
                DismissAll(onFinish);
            else
            {
                SetHeadingText(menuManager.beingBroughtInMenu.menuName, onFinish);
            }
        }
    }

    public void DismissAll(System.Action onFinish = null)
    {
        // Both flags set breaks the one-at-a-time rule, so it is logged and both are dismissed in
        // sequence. With neither flag set nothing runs and onFinish is not invoked.
        if (_logoBroughtIn && _headingBroughtIn)
        {
            DebugUtils.LogError("Heading AND logo being dismissed, should only be one or the other");
            DismissHeading(() =>
                {
                    DismissLogo(onFinish);
                });
        }
        else
        {
            if (_logoBroughtIn)
            {
                DismissLogo(onFinish);
            }
            else if (_headingBroughtIn)
            {
                DismissHeading(onFinish);
            }
        }
    }

    public void SetHeadingText(string newHeadingText, System.Action onFinish)
    {
        if (_atStart)
            _headingElement.gameObject.SetActive(false);
        _atStart = false;
        DebugUtils.Log("Setting heading to \"", newHeadingText, "\"");
        // An empty heading shows the logo instead.
        if (newHeadingText == string.Empty)
        {
            ShowLogo(onFinish);
        }
        else
        {
            if (_logoBroughtIn)
            {
                // Localized text is driven through its tag and plain text through Text. The text
                // is set before the logo is dismissed so it is ready when the heading comes in.
                if (_headingElement.text.localized)
                    _headingElement.text.LocalizedTag = newHeadingText;
                else
                    _headingElement.text.Text = newHeadingText;
                DismissLogo(() =>
                    {
                        BringInHeading(onFinish);
                    });
            }
            else
            {
                // Comparing against the current tag or text avoids replaying the animation.
                // Example: with "Options" in and "Options" requested, onFinish runs at once. With
                // "Audio" requested, the heading is dismissed, the text is swapped in the
                // callback, and the heading is brought back in.
                bool needToChangeText = false;

                if (_headingElement.text.localized)
                    needToChangeText = _headingElement.text.LocalizedTag != newHeadingText;
                else
                    needToChangeText = _headingElement.text.Text != newHeadingText;

                    if (needToChangeText)
                    {
                        Action bringIn = () =>
                        {
                            if (_headingElement.text.localized)
                                _headingElement.text.LocalizedTag = newHeadingText;
                            else
                                _headingElement.text.Text = newHeadingText;
                            BringInHeading(onFinish);
                        };
                        
                        if (_headingBroughtIn == true)
                        {
                            DismissHeading(bringIn);
                        } 
                        else
                        {
                            bringIn();
                        }

                    }
                    else
                    {
                        if (_headingBroughtIn == true)
                        {
                            if (onFinish != null) onFinish();
                        }
                        else{
                            BringInHeading(onFinish);
                        }
                    }
            }
        }
    }

}
