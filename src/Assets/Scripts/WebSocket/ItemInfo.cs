/*
 * Detail popup for an item slot: it shows the item's table name and turns on buttons according to
 * where the slot came from. Inventory NFT items get redeem only, while other inventory items get
 * use and minting, each hidden when the item type is ChipIn_Only. Shop items get buy.
 */
using UnityEngine;

public class ItemInfo : MonoBehaviour
{
    /// <summary>
    /// Purchase quantity, starting at 1, read by ItemPanel.OnClickBuy and set by OnClickCount.
    /// </summary>
    [HideInInspector]
    public int m_nCount = 1;
    public UILabel labelName;

    public GameObject objNfting;
    public GameObject objUseBtn;
    public GameObject objBuyBtn;
    public GameObject objMintingBtn;
    public GameObject objRedeemBtn;

    private ItemSlot m_pSlot;

    public void Open(ItemSlot pSlot)
    {
        m_pSlot = pSlot;

        gameObject.SetActive(true);

        // The item number must exist in the item table; a missing key throws.
        tbItem tbitem = MonoSingleton<TableManager>.instance.m_mapItem[pSlot.m_pItem.nItemNo];
        labelName.text = tbitem.szName;

        // All buttons are hidden first so only those the switch enables remain; any other source
        // type shows none.
        objUseBtn.SetActive(false);
        objBuyBtn.SetActive(false);
        objRedeemBtn.SetActive(false);
        objMintingBtn.SetActive(false);

        ItemFromType eFrom = pSlot.m_eFrom;
        switch (eFrom)
        {
            case ItemFromType.Inven:
                {
                    if (pSlot.m_pItem.bNft == true)
                    {
                        objRedeemBtn.SetActive(true);
                    }
                    else
                    {
                        objUseBtn.SetActive(MonoSingleton<TableManager>.instance.GetTbItemType(pSlot.m_pItem.nItemNo) != ItemType.ChipIn_Only);
                        objMintingBtn.SetActive(tbitem.eType != ItemType.ChipIn_Only);
                    }
                }
                break;
            case ItemFromType.Shop:
                {
                    objBuyBtn.SetActive(true);
                }
                break;
        }
    }

    public void OnClickClose()
    {
        m_pSlot.objSelected.SetActive(false);
        gameObject.SetActive(false);
    }

    public void OnClickCount()
    {
        // Reads the quantity from the part of the parent's name after the first 'x', e.g. a parent
        // named "Btn_x10" sets 10.
        m_nCount = System.Convert.ToInt32(UIButton.current.transform.parent.name.Split('x')[1]);
    }
}
