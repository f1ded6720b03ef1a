/*
 * Holds one item's packet and source for a grid slot and shows its table name and icon; InitShop
 * only records the packet and shop source, leaving the labels untouched.
 */
using UnityEngine;

public class ItemSlot : MonoBehaviour
{
    public UILabel labelName;
    public UISprite sprItem;
    public UILabel labelPrice;

    public GameObject objBgBtn;
    public GameObject objSelected;

    public pktItem m_pItem { get; set; }
    public ItemFromType m_eFrom { get; set; }

    public void InitSet(pktItem pItem, ItemFromType eFrom)
    {
        m_pItem = pItem;
        m_eFrom = eFrom;

        tbItem tbitem = MonoSingleton<TableManager>.instance.m_mapItem[pItem.nItemNo];
        labelName.text = tbitem.szName;

        // The icon uses the item number's last two digits, e.g. item 1203 gives "ItemIcon_3"; NFT
        // items use the ItemIconSet_ prefix.
        sprItem.spriteName = pItem.bNft == true ? string.Format("ItemIconSet_{0}", pItem.nItemNo % 100) : string.Format("ItemIcon_{0}", pItem.nItemNo % 100);

        // The source is set to Inven whatever eFrom was passed, so slots built here get inventory
        // buttons in ItemInfo.
        m_eFrom = ItemFromType.Inven;
    }

    public void InitShop(pktItem pItem)
    {
        m_pItem = pItem;
        m_eFrom = ItemFromType.Shop;
    }

}
