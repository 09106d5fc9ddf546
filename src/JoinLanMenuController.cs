using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class JoinLanMenuController : MonoBehaviour
{
    #region Member variables - Unity Inspector
    [SerializeField] MenuManager _menuManager;
    [SerializeField] UIScrollList _gameScrollList;
    [SerializeField] GameObject _buttonPrefab;
    [SerializeField] GameObject _joinByIpPrefab;
    [SerializeField] MenuListLayout _loadingIcon;
    [SerializeField] MenuElement _refreshElement;
    #endregion

    #region Member variables - private
    private UITextField _uiTextField;
    #endregion

    #region Private Methods
    private void Start()
    {
        // The prefab stays inactive except while it is cloned in CreateButton.
        _buttonPrefab.SetActive(false);
        
        if(!GameSession.isOuyaBuild)
        {
            // The join-by-IP row is created once and is always the list's last item. ClearList and
            // CreateButton depend on that.
            var ipAddressItem = _gameScrollList.CreateItem(_joinByIpPrefab);
            var uiButton = ipAddressItem.gameObject.GetComponentInChildren<UIButton>();
            uiButton.scriptWithMethodToInvoke = this;

            ReregisterListItems();

            _uiTextField = ipAddressItem.gameObject.GetComponentInChildren<UITextField>();
            // Every edit goes through ValidateIpAddress, so the field always holds a partial
            // dotted address.
            _uiTextField.AddValidationDelegate(ValidateIpAddress);
            _uiTextField.Text = "0.0.0.0";
        }
    }

    private void OnMenuShown()
    {
        // This needs to be done specifically on this menu, so that it will
        // create a connection with the server even if the server type is set to
        // something other than LAN in the menu transition
        UnityMultiplayerBackend backend = UnityEngine.Object.FindObjectOfType(typeof(UnityMultiplayerBackend)) as UnityMultiplayerBackend;
		backend.useLANMatchmaker = true;
		backend.useMasterServer = false;
		Multiplayer.SwitchBackend(backend);

        _loadingIcon.elementEnabled = false;
        _buttonPrefab.SetActive(false);

        // The refresh is delayed a frame so the backend switch and re-registration come first.
        _gameScrollList.ScrollToItem(0, 0.0f);
        ReregisterListItems();

        CoroutineUtils.OnNextFrameCoroutine(() => { RefreshList(); } );
    }

    /// <summary>
    /// Items created at runtime must find their menu container again, or menu navigation won't
    /// reach them.
    /// </summary>
    private void ReregisterListItems()
    {
        // Reregister all children within the scroll list
        var children = _gameScrollList.GetComponentsInChildren<MenuElementBase>();
        foreach(var child in children)
        {
            child.RefindMenuContainer();
        }
    }

    private void ClearList()
    {
        // Remove all items but the IP address
        while(_gameScrollList.Count > 1)    
        {
            _gameScrollList.RemoveItem(0, true);
        }
    }

    private IUIListObject CreateButton(string ip, string comment, int position)
    {
        _buttonPrefab.SetActive(true);
        var button = _gameScrollList.CreateItem(_buttonPrefab, position, ip);
        
        // Find other sprite texts and add the button's comment
        var spriteTexts = button.gameObject.GetComponentsInChildren<SpriteText>();
        for(int i = 0; i < spriteTexts.Length; i++)
        {
            // TextObj holds the ip. Every other SpriteText on the button shows the player-count
            // comment.
            if(spriteTexts[i] != button.TextObj)
            {
                spriteTexts[i].Text = comment;
            }
        }

        _buttonPrefab.SetActive(false);
        return button;
    }

    private EZInputDelegate CreateButtonInputDelegate(HostData hostData)
    {
        return (ref POINTER_INFO ptr) => 
		{
            // Taps on a full host are ignored.
            if(ptr.evt == POINTER_INFO.INPUT_EVENT.TAP && hostData.connectedPlayers < hostData.playerLimit)
            {
				_menuManager.multiplayerMenuController.JoinGame(hostData, GameSession.Connectivity.LAN);
            }
        };
    }

    IEnumerator RefreshRoutine()
    {
        UnityMultiplayerBackend backend = Multiplayer.backend as UnityMultiplayerBackend;
        if (backend == null)
            yield break;

        // This blocks a second refresh until this one ends or the component is disabled.
        refreshing = true;
		
        backend.RequestHostList();
        
		ClearList();

        _loadingIcon.elementEnabled = true;
        _loadingIcon.DismissImmediate();
        _loadingIcon.BringIn();

		yield return null;
        // The refresh button is drawn pressed for the whole polling period.
        _refreshElement.RenderButtonDown();

        // Poll host list over 5 seconds
        float t = 0.0f;
        var createdButtons = new Dictionary<string, IUIListObject>();
        while(t < 5.0f)
        {
            foreach(var hostData in backend.PollHostList())
            {
                // Hosts are keyed by their first ip, so a host seen again in later polls adds no
                // second button.
                var ipAddress = hostData.ip[0];
                if(!createdButtons.ContainsKey(ipAddress))
                {
                    string comment = Language.Get("UI_MULTIPLAYER_PLAYERS_DISPLAY");
                    comment = comment.Replace("<NUM>", hostData.connectedPlayers.ToString()).Replace("<MAX>", hostData.playerLimit.ToString());

                    // Each new button goes at index createdButtons.Count, so hosts appear in the
                    // order found, above the IP row.
                    var newButton = CreateButton(ipAddress, comment, createdButtons.Count);
                    newButton.AddInputDelegate(CreateButtonInputDelegate(hostData));

                    createdButtons.Add(ipAddress, newButton);
                    ReregisterListItems();
                }
            }

            // Don't allow time to pause the routine
            var lastTime = Time.realtimeSinceStartup;
            yield return null;
            // Real frame time is counted, so the 5 seconds pass even while timeScale is 0.
            t += Time.realtimeSinceStartup - lastTime;
        }

        ReregisterListItems();
        refreshing = false;
        _refreshElement.RenderButtonUp();

        _loadingIcon.Dismiss();
    }

    private bool refreshing;
    private void RefreshList()
    {
        // Only refresh if we are not already refreshing
        if(refreshing)
            return;
        
        StartCoroutine(RefreshRoutine());
    }

    private void JoinByIP()
    {
        _menuManager.multiplayerMenuController.JoinGame(_uiTextField.Text);
    }

    private string ValidateIpAddress(UITextField field, string text, ref int insertionPoint)
    {
        // If text is empty, do nothing
        if(text == string.Empty)
            return string.Empty;

        // Split text up by the dot deliminators
        string[] textSplit = text.Split('.');

        // If the last character is a dot, a split is made no matter where
        // in the text input the dot is
        // If the last character is a dot, save it, and give it back at the
        // end
        // Previously we were just giving the case where one final dot is added
        // onto the end, but if the user where to go back and edit the middle 
        // of the typed IP address, without accounting for this, the last dot
        // would be lost on the next edit.
        string finalDot = (text[text.Length-1] == '.') ? "." : string.Empty;

        // Find the number represented by each piece of the IP address
        int[] ipNums = new int[]{-1, -1, -1, -1};
        for(int i = 0; i < textSplit.Length; i++)
        {
            // If i >= 4 or the string has nothing in it leave the value at -1 and
            // break out of the loop
            if(i >= 4 || textSplit[i] == string.Empty)
                break;

            // Read this piece by character, parsing out any disallowed values
            string parsedString = string.Empty;
            foreach(char ch in textSplit[i])
            {
                if(ch >= '0' && ch <= '9')
                    parsedString += ch;
            }

            if(parsedString == string.Empty)
                break;

            ipNums[i] = int.Parse(parsedString);

            // If the value is above 255, bring down an order of magnitude
            while(ipNums[i] > 255)
            {
                // Cutting trailing digits keeps the leading ones: 999 becomes 99, and 2560 becomes
                // 25.
                ipNums[i] = ipNums[i] / 10;
            }
        }

        // Construct a string out of the parsed IP address
        string newText = string.Empty;
        for(int i = 0; i < 4; i++)
        {
            // If this number has not been filled, do not add on a dot at the end
            if(ipNums[i] == -1)
                break;

            // If this isn't the first digit, add a dot
            if(i > 0)
                newText += '.';
            newText += ipNums[i];
        }

        // If the final digit is filled, do not add on a dot on the end
        if(ipNums[3] != -1)
        {
            finalDot = string.Empty;
        }

        return newText + finalDot;
    }

    private void OnDisable()
    {
        // Disabling stops the coroutine before it can clear the flag, so it is cleared here to let
        // RefreshList run again.
        refreshing = false;
    }
    #endregion
}
