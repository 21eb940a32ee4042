/*
 * Base for store entries that holds the shared UI references. It calls the overridable PublishItem
 * on every OnEnable, so each entry refreshes whenever it is shown again.
 */
using UnityEngine;

public class UIStoreItemBase : MonoBehaviour
{
    void OnEnable()
    {
        PublishItem();
    }

    public string m_billingID;
    public UITexture m_texture;
    public UILabel m_title;
    public UILabel m_desc;
    public UILabel m_priceMoney;
    public UILabel m_priceTokens;
    public UILabel m_discount;

    public Transform m_stripe;
    public UILabel m_stripeText;
    

    public virtual void ButtonPress()
    {
    }

    public virtual void PublishItem()
    {
    }
};
