/*
 * Store entry for a token pack picked by m_item. The index selects the g_Globals IAP ids and
 * amounts and the local texture and tag arrays. PublishItem fills price, discount, amount, title,
 * icon and optional promo text. When AMenu.off_ctr is false, PublishItem also hides the stripe and
 * items above 2, hides item 2's corner and blanks the money price. ButtonPress buys the IAP when
 * off_ctr is set; otherwise it shows a video for items 0 to 2.
 */
using UnityEngine;

using Prime31;

public class UIStoreItemTokens : UIStoreItemBase
{
    public bool m_isFeatured = false;
    public int m_item = 0;
    public Texture[] m_tokensTextures;
    public string[] m_tokensDescLocTags;
    public UILabel m_xperiaPromo;
    public override void PublishItem()
    {
        if (Billing.m_xperiaPromo)
        {
            NGUITools.SetActive(m_xperiaPromo.gameObject, true);
            // The promo number is the boosted amount minus the base amount: a base of 100 boosted
            // to 120 inserts 20 into the localized format.
            m_xperiaPromo.text = string.Format(Localization.Localize("PromoXperia_ExtraTokens"), g_Globals.GetTokensPromoBoost(g_Globals.m_tokenAmount[m_item]) - g_Globals.m_tokenAmount[m_item]);
        }
        else
        {
            NGUITools.SetActive(m_xperiaPromo.gameObject, false);
        }


        // Price and discount both come from billing lookups on the pack's IAP id.
        m_priceMoney.text = g_BillingData.GetPurchaseItemPrice(g_Globals.m_tokenIAP[m_item]);
        m_discount.text = g_BillingData.GetPurchaseItemDiscount(g_Globals.m_tokenIAP[m_item]);
        m_desc.text = g_Globals.m_tokenAmount[m_item].ToString();

        if (m_tokensDescLocTags.Length > m_item && m_tokensDescLocTags[m_item] != null)
        {
            m_title.text = Localization.Localize(m_tokensDescLocTags[m_item]);
        }
        else
        {
            // A missing tag shows the literal title "Null" and logs the item index.
            m_title.text = "Null";
            Console.LogError(gameObject.name + ": Name for '" + m_item + "' is missing...");
        }

        if (m_tokensTextures.Length > m_item && m_tokensTextures[m_item] != null)
        {
            m_texture.mainTexture = m_tokensTextures[m_item];
            NGUITools.SetActive(m_texture.gameObject, true);
        }
        else
        {
            Console.LogError(gameObject.name + ": texture for '" + m_item + "' is missing...");
            NGUITools.SetActive(m_texture.gameObject, false);
        }

        if (AMenu.off_ctr)
        {
        }
        else
        {
            // The stripe is optional and is hidden only when assigned.
            if (m_stripe!=null)
            {
                NGUITools.SetActive(m_stripe.gameObject, false);
            }
            // Items 3 and up deactivate the whole entry; the lines below still run for them.
            if(m_item >2)
            {
                NGUITools.SetActive(gameObject, false);
            }
            if(m_item == 2)
            {
                // Needs a child named Corner, or FindChild returns null and the call throws.
                NGUITools.SetActive(transform.FindChild("Corner").gameObject, false);
            }
            // Overwrites the price set above, so the money price shows only when off_ctr is set.
            m_priceMoney.text = "";
        }
    }

    public virtual void ButtonPress()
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

            g_BillingData.PurchaseItem(g_Globals.m_tokenIAP[m_item], ok, error);
        }
        else
        {
            // Each item index is checked separately; indices above 2 do nothing, and the second
            // showVideo argument equals m_item.
            if (m_item == 0)
            {
                AMenu.mInstance.showVideo(3, 0);
            }
            if (m_item == 1)
            {
                // Item 1 shows a video only when AMenu.IsFreeToken1Aevalible allows it; otherwise
                // it shows a toast.
                if (AMenu.IsFreeToken1Aevalible())
                {
                    AMenu.mInstance.showVideo(3, 1);
                }
                else
                {
                    AMenu.showToast("今日领取次数已达上限");
                }
            }
            if (m_item == 2)
            {
                // Item 2 is gated the same way by AMenu.IsFreeToken2Aevalible.
                if (AMenu.IsFreeToken2Aevalible())
                {
                    AMenu.mInstance.showVideo(3, 2);
                }
                else
                {
                    AMenu.showToast("今日领取次数已达上限");
                }
            }          
        }
    }
}
