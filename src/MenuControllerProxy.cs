using UnityEngine;

/// <summary>
/// This class provides an easy way to send shown and hidden
/// notifications to a menu controller that is not attached to
/// the same game object as the menu. To use set up this class
/// on the game object containing the menu you want to show,
/// and reference a menu controller
/// </summary>
public class MenuControllerProxy : MonoBehaviour
{
    #region Member variables - Inspector
    [SerializeField] Menu _thisMenu;
    [SerializeField] MonoBehaviour _menuController;
    #endregion

    #region Private Methods
    void OnMenuShown()
    {
        // The menu goes along as the argument, so one controller can tell which proxied menu
        // changed. Controllers without the handler are ignored.
        _menuController.SendMessage("OnProxyMenuShown", _thisMenu, SendMessageOptions.DontRequireReceiver);
    }

    void OnMenuHidden()
    {
        _menuController.SendMessage("OnProxyMenuHidden", _thisMenu, SendMessageOptions.DontRequireReceiver);
    }
    #endregion
}
