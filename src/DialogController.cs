/*
 * Drives one shared dialog menu that shows a message with optional OK and Back buttons and runs a
 * caller-supplied callback on a press. ShowDialog may be called while the dialog is already up; it
 * then replaces the text and callbacks and animates only the buttons whose enabled state changed.
 * It links the dialog back to the menu it was opened over. A press with no callback, and
 * HideDialog, run the back action of the menu that holds the Back button.
 */
using UnityEngine;
using System;

public class DialogController : MonoBehaviour
{
    public enum DialogType
    {
        OkBack,
        Ok,
        Back,
        None
    }

    #region Member variables - Unity Inspector
    [SerializeField] Menu _dialogMenu;
    [SerializeField] MenuElement _okButton;
    [SerializeField] MenuElement _backButton;
    [SerializeField] SpriteText _okText;
    [SerializeField] SpriteText _backText;
    [SerializeField] SpriteText _dialogText;
    #endregion

    #region Member variables - Private
    /// <summary>
    /// Each callback runs at most once per ShowDialog call, because the press handlers clear it
    /// before invoking it.
    /// </summary>
    private Action _onOkAction = null;
    private Action _onBackAction = null;
    #endregion

    #region Properties
    public bool Shown
    {
        get
        {
            return _dialogMenu.gameObject.activeInHierarchy;
        }
    }
    #endregion

    #region Public Methods
    public void ShowDialog(
        string text, 
        DialogType dialogType = DialogType.OkBack, 
        Action onOk = null, 
        Action onBack = null, 
        string customOkText = "UI_DIALOG_OK",
        string customBackText = "UI_DIALOG_BACK",
        SpriteText.Alignment_Type alignment = SpriteText.Alignment_Type.Center,
        MenuManager.MenuChangeOption menuChangeOptions = MenuManager.MenuChangeOption.None)
    {
        _onOkAction = onOk;
        _onBackAction = onBack;

        // A label takes the string as a localization tag when its SpriteText is localized,
        // otherwise as literal text.
        if(_okText.localized)
            _okText.LocalizedTag = customOkText;
        else
            _okText.Text = customOkText;

        if(_backText.localized)
            _backText.LocalizedTag = customBackText;
        else
            _backText.Text = customBackText;

        _dialogText.SetAlignment(alignment);

        if(_dialogText.localized)
            _dialogText.LocalizedTag = text;
        else
            _dialogText.Text = text;

        // Keep track of whether the elements were enabled or not
        bool okWasEnabled = _okButton.elementEnabled;
        bool backWasEnabled = _backButton.elementEnabled;

        if(dialogType == DialogType.OkBack)
        {
            _okButton.elementEnabled = true;
            _backButton.elementEnabled = true;
        }

        if(dialogType == DialogType.Ok)
        {
            _okButton.elementEnabled = true;
            _backButton.elementEnabled = false;
        }

        if(dialogType == DialogType.Back)
        {
            _okButton.elementEnabled = false;
            _backButton.elementEnabled = true;
        }

        if(dialogType == DialogType.None)
        {
            _okButton.elementEnabled = false;
            _backButton.elementEnabled = false;
        }

        // Changes are animated only while the dialog is visible. For example, going from Ok to
        // None dismisses the OK button, and going from None to OkBack brings both buttons in. A
        // hidden dialog just takes the new flags.
        if(Shown)
        {
            if(!okWasEnabled && _okButton.elementEnabled)
                _okButton.BringIn();
            if(!backWasEnabled && _backButton.elementEnabled)
                _backButton.BringIn();

            if(okWasEnabled && !_okButton.elementEnabled)
                _okButton.Dismiss();
            if(backWasEnabled && !_backButton.elementEnabled)
                _backButton.Dismiss();
        }

        // The dialog should link back to the current menu; if the
        // current menu doesn't record, or is this dialog, store the last recorded linked from
        if (_dialogMenu.menuManager.currentMenu != null && (_dialogMenu.menuManager.currentMenu.doNotRecordInLinkHistories || _dialogMenu.menuManager.currentMenu == _dialogMenu))
        {
            // Re-showing the dialog over itself keeps the link to the menu it was first opened
            // over. A null current menu falls to the else branch and stores a null link.
            _dialogMenu.SetLinkedFromMenu(_dialogMenu.menuManager.currentMenu.linkedFromMenu);
        }
        else
        {
            _dialogMenu.SetLinkedFromMenu(_dialogMenu.menuManager.currentMenu);
        }

        _dialogMenu.menuManager.Show(_dialogMenu, menuChangeOptions, MenuManager.MenuChangeOption.DoNotRecordHistory);
    }

    public void OkPressed()
    {
        if(_onOkAction != null)
        {
            // Clearing before invoking lets the callback call ShowDialog with a new action without
            // that action being wiped afterwards.
            var temp = _onOkAction;
            _onOkAction = null;
            temp();
        }
        else
            _backButton.menu.PerformBackAction();
    }

    public void BackPressed()
    {
        if(_onBackAction != null)
        {
            var temp = _onBackAction;
            _onBackAction = null;
            temp();
        }
        else
            _backButton.menu.PerformBackAction();
    }

    public void HideDialog()
    {
        _backButton.menu.PerformBackAction();
    }
    #endregion
}
