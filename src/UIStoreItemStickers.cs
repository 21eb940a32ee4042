/*
 * Store entry that trades tokens for a sticker pack picked by m_item. The index selects the
 * g_Globals sticker keys and amounts and the local texture and tag arrays. PublishItem shows
 * price, amount, discount, title and icon, logging and falling back when an entry is missing.
 * ButtonPress checks the token balance first and then exchanges the item.
 */
using UnityEngine;

public class UIStoreItemStickers : UIStoreItemBase
{
    public int m_item = 0;    
    public Texture[] m_stickersTextures;
    public string[] m_stickersDescLocTags;

    public override void PublishItem()
    {
        m_priceTokens.text = Billing.g_Tokens[g_Globals.m_stickerTokens[m_item]] + " \\token";
        m_desc.text = g_Globals.m_stickerAmount[m_item].ToString();
        m_discount.text = g_BillingData.GetPurchaseItemDiscount(g_Globals.m_stickerTokens[m_item]);

        // The length check covers only the local arrays; the g_Globals arrays above must also
        // cover m_item.
        if (m_stickersDescLocTags.Length > m_item && m_stickersDescLocTags[m_item] != null)
        {
            m_title.text = Localization.Localize(m_stickersDescLocTags[m_item]);
        }
        else
        {
            // A missing tag shows the literal title "Null" and logs which item lacks it.
            m_title.text = "Null";
            Console.LogError(gameObject.name + ": Name for '" + m_item + "' is missing...");
        }

        if (m_stickersTextures.Length > m_item && m_stickersTextures[m_item] != null)
        {
            m_texture.mainTexture = m_stickersTextures[m_item];
            NGUITools.SetActive(m_texture.gameObject, true);
        }
        else
        {
            Console.LogError(gameObject.name + ": texture for '" + m_item + "' is missing...");
            NGUITools.SetActive(m_texture.gameObject, false);
        }
    }

    public virtual void ButtonPress()
    {
        // Only a cost above the balance goes to the store: with cost 10 and balance 10, the
        // exchange is tried.
        if (Billing.g_Tokens[g_Globals.m_stickerTokens[m_item]] > g_SaveData.m_curPlayer.GetTokens())
        {
            UIStoreScreen.OpenStore(StoreTab.Tokens);
        }
        else
        {
            if (g_BillingData.ExchangeItem(g_Globals.m_stickerTokens[m_item], false))
            {
                UIStoreScreen.m_instance.ShowPurchaseCompleteDialog(transform, null);
            }
            else
            {
                // A failed exchange also sends the player to the Tokens tab.
                UIStoreScreen.OpenStore(StoreTab.Tokens);
            }
        }
    }
}
