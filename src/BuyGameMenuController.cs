/*
 * Runs the menu that sells the full-game unlock. It starts a purchase or a restore through
 * PurchaseSystem and shows progress and result dialogs through the menu's DialogController. On
 * success it sets boughtFullGameOnOUYA in global save slot 0 and saves, and once that dialog is
 * confirmed it backs out of this menu. The restore coroutine and its callback share a static flag,
 * so a reply that has not arrived by the timeout is reported as a failure.
 */
using System.Collections;
using UnityEngine;
using System.Collections.Generic;

public class BuyGameMenuController : MonoBehaviour
{
	#region Member Variables - Unity Inspector
	[SerializeField] Menu buyGameMenu;
	[SerializeField] MenuElement _buyButton;
    /// <summary>
    /// Sent to the store and compared with restored product ids by exact string equality.
    /// </summary>
    [SerializeField] string _fullGameID = "IAP_FULL_GAME_UNLOCK";
    #endregion
	
	#region Member Variables - Private
    /// <summary>
    /// Set when a restore starts and cleared by OnRestoredTransactions. It is static, so every
    /// instance of this controller shares it.
    /// </summary>
    private static bool _restoringPurchases = false;
	#endregion
	
	#region Private Methods
    /// <summary>
    /// Callback handed to PurchaseProduct. On Successful the unlock is saved before the dialog
    /// appears, so it persists even if the dialog is never confirmed. Failed and Error show the
    /// same message.
    /// </summary>
    private void OnPurchaseResponse(string id, PurchaseResponse response)
    {
        DebugUtils.Log("Response from purchase system for ", id + " was ", response.ToString());
        switch(response)
        {
        case PurchaseResponse.Successful:
            {
                SaveGameManager.instance.globalSaveData[0].boughtFullGameOnOUYA = true;
                SaveGameManager.instance.SaveGlobalData();

                buyGameMenu.menuManager.dialogController.ShowDialog("UI_PURCHASE_SUCCESS", DialogController.DialogType.Ok, 
                    () => 
                    {
                        buyGameMenu.menuManager.dialogController.HideDialog();
                        // Deferred a frame so this menu's back action is not issued in the same
                        // frame as the dialog's back action from HideDialog.
                        CoroutineUtils.OnNextFrameCoroutine(() => {
                            buyGameMenu.PerformBackAction();
                        });
                    }, 
                    null);
                break;
            }
        case PurchaseResponse.Failed:
        case PurchaseResponse.Error:
            buyGameMenu.menuManager.dialogController.ShowDialog("UI_PURCHASE_FAILED", DialogController.DialogType.Ok, 
                () => 
                {
                    buyGameMenu.menuManager.dialogController.HideDialog();
                }, 
                null);

            break;
        default:
            // For the busy response, just hide
            // the dialog
            buyGameMenu.menuManager.dialogController.HideDialog();
            break;
        }
    }

    void OnRestoredTransactions(bool restored, List<PurchaseDatabase.Product> products)
    {
        _restoringPurchases = false;

        // If restored is false the products are never scanned, and the restore-failed dialog is
        // shown.
        bool purchasedFullGame = false;
        if(restored)
        {
            foreach(var prod in products)
            {
                if(prod.id == _fullGameID)
                    purchasedFullGame = true;
            }
        }

        DebugUtils.Log("Has purchased game in the past: " + purchasedFullGame);

        if(purchasedFullGame)
        {
            SaveGameManager.instance.globalSaveData[0].boughtFullGameOnOUYA = true;
            SaveGameManager.instance.SaveGlobalData();

            buyGameMenu.menuManager.dialogController.ShowDialog("UI_PURCHASE_RESTORED", DialogController.DialogType.Ok, 
                () => 
                {
                    buyGameMenu.menuManager.dialogController.HideDialog();
                    CoroutineUtils.OnNextFrameCoroutine(() => {
                        buyGameMenu.PerformBackAction();
                    });
                }, 
                null);
        }
        else
        {
            buyGameMenu.menuManager.dialogController.ShowDialog("UI_RESTORE_PURCHASE_FAILED", DialogController.DialogType.Ok, 
                () => 
                {
                    buyGameMenu.menuManager.dialogController.HideDialog();
                }, 
                null);
        }
    }

    private void BuyGame()
    {
        buyGameMenu.menuManager.dialogController.ShowDialog("UI_CONNECTING_TO_STORE", DialogController.DialogType.None, null, null);

                        
        // Wait a second to show the connecting dialog, then
        // purchase the product
        CoroutineUtils.AfterRealSecondsCoroutine(0.5f, () => {
            // The connecting dialog has no buttons, so it stays up until OnPurchaseResponse
            // replaces or hides it.
            PurchaseSystem.instance.PurchaseProduct(_fullGameID, 1, OnPurchaseResponse);
        });
    }

    private void RestorePurchases()
    {
        CoroutineUtils.instance.StartCoroutine(RestorePurchasesRoutine());
    }

    IEnumerator RestorePurchasesRoutine()
    {
        _restoringPurchases = true;
        
        buyGameMenu.menuManager.dialogController.ShowDialog("UI_CONNECTING_TO_STORE", DialogController.DialogType.None, null, null);

        yield return CoroutineUtils.WaitForRealSeconds(0.5f);
        
        PurchaseSystem.instance.RestoreTransactions(OnRestoredTransactions);

        // Ten seconds after the request, a still-set flag means no reply arrived, and a failure
        // dialog is shown.
        yield return CoroutineUtils.WaitForRealSeconds(10.0f);

        if (_restoringPurchases)
        {
            buyGameMenu.menuManager.dialogController.ShowDialog("UI_PURCHASE_FAILED", DialogController.DialogType.Ok, 
                () => 
                {
                    buyGameMenu.menuManager.dialogController.HideDialog();
                }, 
                null);
        }
    }

	private void BackPressed()
	{
		buyGameMenu.PerformBackAction();
        // hasInstance is checked first, so the back action also works when no GameController
        // exists.
        if (GameController.hasInstance && GameController.instance.stateMachine.state == GameController.State.Starting)
        {
            buyGameMenu.menuManager.gameStarter.LoadTitleScreen(false);
        }
	}
	
	private void OnMenuShown()
	{
        DebugUtils.Log("Buy menu shown");
		// Runs each time the menu appears, so selection always starts on the buy button.
		buyGameMenu.selectedItem = _buyButton;
	}
	#endregion
}
