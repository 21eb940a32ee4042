/*
 * Store entry for lives, with behaviour picked by m_item. Item 2 spends tokens on a life restore.
 * Item 3 buys the first health IAP or, when AMenu.off_ctr is false, shows a video.
 * ExecuteInEditMode makes the inherited OnEnable, and so PublishItem, run in the editor too.
 */
using UnityEngine;
using Prime31;

[ExecuteInEditMode]
public class UIStoreItemHealth : UIStoreItemBase
{
    public UILabel m_livesCount;
    public int m_item = 0;
    
    public override void ButtonPress()
    {        
        // Values other than 2 and 3 do nothing on press.
        if(m_item == 2)//live 2
        {
            //use token buy a lives
            if (g_SaveData.m_curPlayer.UseTokensForRestore())
            {
                // A successful restore closes the store; a failed one sends the player to the
                // Tokens tab.
                UIStoreScreen.m_instance.ButtonScreenClose();
            }
            else
            {                   
                UIStoreScreen.OpenStore(StoreTab.Tokens);
            }
        }
        else if (m_item == 3)//ad reward
        {
            if (AMenu.off_ctr)
            {
                // The success callback shows the completion dialog and returns true; the error
                // callback shows the error dialog.
                PurchaseResultOk ok = delegate(string productId, bool isDuplicate, string receipt, string transactionId)
                {
                    UIStoreScreen.m_instance.ShowPurchaseCompleteDialog(transform, null);

                    return true;
                };
                PurchaseResultError error = delegate(string errorCode)
                {
                    UIStoreScreen.m_instance.ShowPurchaseErrorDialog();
                };

                g_BillingData.PurchaseItem(g_Globals.m_healthIAP[0], ok, error);
            }
            else
            {
                AMenu.mInstance.showVideo(4, 0);
            }
        }
    }
    public override void PublishItem()
    {        
        if(m_item == 2)//live 2
        {
            // With an "extra_life" cost of 5 the label reads "5 \token".
            m_priceTokens.text = Billing.g_Tokens["extra_life"] + " \\token";
        }
        else if(m_item == 3)//ad reward
        {
            if (AMenu.off_ctr)
            {
            }
            else
            {
                m_priceMoney.text = g_BillingData.GetPurchaseItemPrice(g_Globals.m_healthIAP[0]);
                m_priceMoney.text = "";
                // Needs a child named ToPurchase, or FindChild returns null and the call throws.
                NGUITools.SetActive(transform.FindChild("ToPurchase").gameObject, false);
            }
        }
    }
}
