/*
 * Store entry for a suit Gadget, with references for a featured marker and for purchased and
 * not-purchased widget groups.
 */
using UnityEngine;
using Prime31;

[ExecuteInEditMode]
public class UIStoreItemSuits : UIStoreItemBase
{
    public bool m_isFeatured = false;
    public GameObject m_featuredDummy;
    public Gadget m_gadget;

    public Transform m_purchasedWidgets;
    public Transform m_notPurchasedWidgets;

    public override void ButtonPress()
    {
    }

    public override void PublishItem()
    {
    }

    void Start()
    {
    }
}
