/*
 * Runs the shop and inventory item panel, whose two slot lists are each a scroll view and grid
 * bound in Awake to the shared shop and inventory maps. Enabling the panel requests the NFT
 * inventory and rebuilds the inventory grid from the map on success. Clicking a slot records it as
 * the current slot and opens ItemInfo, whose buttons call back into buy, use, unpack, minting and
 * redeem here. Buy, use and unpack each send a request and, on success, rebuild the inventory and
 * close the popup. Minting and redeem go through the QR panel and finish in OnNftMintFinished and
 * OnNftRedeemFinished.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ItemPanel : MonoBehaviour
{
    [Serializable]
    public class cItemList
    {
        public UIScrollView scrollView;
        public UIGrid grid;

        /// <summary>
        /// Not serialized; Awake assigns the data manager's dictionaries here by reference, so the
        /// lists see later changes to those maps.
        /// </summary>
        [NonSerialized]
        public Dictionary<int, pktItem> mapData;
        public ItemFromType eFrom;
    }
    public GameObject[] objViews;

    public GameObject pfSlot;
    public GameObject pfSlotL;
    public GameObject pfSlotNft;
    public GameObject pfSlotSet;

    public cItemList m_pShopList = new cItemList();
    public cItemList m_pInvenList = new cItemList();
    public ItemInfo m_ItemInfo;

    /// <summary>
    /// Slot last clicked; the buy, use, unpack, minting and redeem handlers all act on its item, so
    /// they need a prior OnClickItemInfo.
    /// </summary>
    ItemSlot m_pSlot;

    void Awake()
    {
        m_pShopList.mapData = MonoSingleton<DataManager>.instance.mapShop;
        m_pInvenList.mapData = MonoSingleton<DataManager>.instance.mapInven;
        m_ItemInfo.gameObject.SetActive(false);
    }

    private void OnEnable()
    {
        UpdateNft();
    }
    void UpdateNft()
    {
        MonoSingleton<WebSocketManager>.instance.Request_NftInven((bool bSuccess) =>
        {
            if (bSuccess == true)
            {
                UpdateList(m_pInvenList);
            }
        });
    }

    public void OnClickClose()
    {
        gameObject.SetActive(false);
    }

    public void Open()
    {
        gameObject.SetActive(true);
        ShowShop();
    }

    public void OnClickCategoryTab()
    {
    }

    public void ShowShop()
    {
        // Re-activates the panel after a 0.1 second delay.
        CoroutineUtils.DelaySecondsRoutine(() =>
       {
           gameObject.SetActive(true);
       }, 0.1f);


        // Shop slots are already placed in the grid; the second underscore-separated part of each
        // name is the item number, e.g. "Item_1203" gives 1203.
        foreach (Transform trans in m_pShopList.grid.GetChildList())
        {
            ItemSlot slot = trans.GetComponent<ItemSlot>();
            EventDelegate ed = new EventDelegate();
            ed.Set(this, "OnClickItemInfo");
            EventDelegate.Add(slot.objBgBtn.GetComponent<UIButton>().onClick, ed);
            int nID = System.Convert.ToInt32(trans.name.Split('_')[1]);
            // Slots whose number is not in the item table are left uninitialized.
            if (MonoSingleton<TableManager>.instance.m_mapItem.ContainsKey(nID) == true)
            {
                slot.InitShop(MonoSingleton<DataManager>.instance.mapShop[nID]);
            }
        }
            
    }
    public void ShowNft()
    {
        CoroutineUtils.DelaySecondsRoutine(() =>
        {
            gameObject.SetActive(true);
        }, 0.1f);
    }
    void UpdateList(cItemList pItemList)
    {
        NGUITools.DestroyChildren(pItemList.grid.transform);

        foreach (KeyValuePair<int, pktItem> item in pItemList.mapData)
        {
            // Entries with a count below 1 get no slot.
            if (item.Value.nCount >= 1)
            {
                MonoSingleton<TableManager>.instance.IsTbItemSealed(item.Value.nItemNo);

                GameObject obj = (item.Value.bNft == true) ? pfSlotNft : pfSlot;
                
                ItemSlot slot = NGUITools.AddChild(pItemList.grid.transform, obj).GetComponent<ItemSlot>();
                slot.InitSet(item.Value, pItemList.eFrom);
                // Name format is itemNo_source_serial, e.g. "1203_Inven_57".
                slot.name = string.Format("{0}_{1}_{2}", item.Value.nItemNo, pItemList.eFrom, item.Value.nSn);

                EventDelegate ed = new EventDelegate();
                ed.Set(this, "OnClickItemInfo");
                slot.objBgBtn.GetComponent<UIButton>().onClick.Add(ed);
            }
        }

        pItemList.grid.Reposition();
    }

    public void OnClickItemInfo()
    {
        // The clicked button's parent must carry the ItemSlot; shop slots get this handler in
        // ShowShop and list slots in UpdateList.
        m_pSlot = UIButton.current.transform.parent.GetComponent<ItemSlot>();
        m_pSlot.objSelected.SetActive(true);
        m_ItemInfo.Open(m_pSlot);
    }

    public void OnClickRefresh()
    {
        UpdateNft();
    }

    public void OnClickBuy()
    {
        int nItemNo = m_pSlot.m_pItem.nItemNo;
        // Cost is table price times the chosen count, e.g. price 500 with count 3 needs 1500
        // chips.
        int nNeed = MonoSingleton<TableManager>.instance.m_mapItem[nItemNo].nPrice * m_ItemInfo.m_nCount;

        // Too few chips stops the purchase before any confirmation or request.
        if(MonoSingleton<DataManager>.instance.pAsset.nChip < nNeed)
        {
            MonoSingleton<MsgBox>.instance.Admin_DialogOk("Not Enough Chip", (bool bSuccess) =>
            {
            });
            return;
        }

        string szMessage = string.Format("Are you sure you want to Buy?\n(Cost {0}Chip)", nNeed);

        MonoSingleton<MsgBox>.instance.Admin_DialogYesNo(szMessage, (bool bYes) =>
        {
            if (bYes)
            {
                MonoSingleton<WebSocketManager>.instance.Request_ItemBuy(nItemNo, m_ItemInfo.m_nCount, (bool bSuccess) =>
                {
                    if (bSuccess == true)
                    {
                        ActionFinished();
                        Debug.Log("> OnClickBuy OK");
                    }
                });
            }
        });
    }


    public void OnClickUse()
    {
        int nItemNo = m_pSlot.m_pItem.nItemNo;

        // Chipbox items skip the generic use dialog and go to the unpack flow.
        if (MonoSingleton<TableManager>.instance.GetTbItemType(nItemNo) == ItemType.Chipbox)
        {
            OnClickChipboxUnpack();
            return;
        }

        MonoSingleton<MsgBox>.instance.Admin_DialogYesNo("Are you sure you want to Use?", (bool bYes) =>
        {
            if (bYes)
            {
                MonoSingleton<WebSocketManager>.instance.Request_ItemUse(nItemNo, (bool bSuccess) =>
               {
                   if(bSuccess == true)
                   {
                       ActionFinished();
                   }
               });
            }
        });
    }

    public void OnClickChipboxUnpack()
    {
        MonoSingleton<MsgBox>.instance.Admin_DialogYesNo("Are you sure you want to Unpack?", (bool bYes) =>
        {
            if (bYes)
            {
                int nItemNo = m_pSlot.m_pItem.nItemNo;
                MonoSingleton<WebSocketManager>.instance.Request_ChiboxUnpack(nItemNo, (bool bSuccess) =>
               {
                   if (bSuccess == true)
                   {
                        // Starts the chip effect from the slot's position toward the lobby's chip
                        // label.
                        StartCoroutine(MonoSingleton<EffectManager>.instance.coGetInChip(m_pSlot.transform, MonoSingleton<LobbyManager>.instance.m_Top.labelMyChip.transform));
                       ActionFinished();
                   }
               });
            }
        });
    }

    /// <summary>
    /// Shared success path: it rebuilds the inventory grid from the map and closes the popup, which
    /// also clears the slot's selected mark.
    /// </summary>
    void ActionFinished()
    {
        UpdateList(m_pInvenList);
        m_ItemInfo.OnClickClose();
    }

    public void OnClickMinting()
    {
        MonoSingleton<MsgBox>.instance.Admin_DialogYesNo("Are you sure you want to Minting?\n(Cost 300Chip)", (bool bYes) =>
        {
            if (bYes == true)
            {
                m_ItemInfo.objNfting.SetActive(true);
                // Subscribes to the QR panel's static close event; OnActionNftQrClosed
                // unsubscribes, pairing each subscription with one close.
                QrEncodePanel.ActionClosed += OnActionNftQrClosed;
                MonoSingleton<CommonManager>.instance.m_QrPanel.Nft_Minting(m_pSlot.m_pItem);
            }
        });
    }

    public void OnActionNftQrClosed()
    {
        m_ItemInfo.objNfting.SetActive(false);
        QrEncodePanel.ActionClosed -= OnActionNftQrClosed;
    }

    /// <summary>
    /// Re-requests the NFT inventory, removes the minted item by serial, rebuilds the grid,
    /// refreshes lobby assets, then clears the busy mark and closes the popup.
    /// </summary>
    public void OnNftMintFinished(pktNft_MintFinished pkt)
    {
        UpdateNft();
        MonoSingleton<DataManager>.instance.RemoveItem(pkt.nSn);
        UpdateList(m_pInvenList);
        MonoSingleton<LobbyManager>.instance.UpdateAsset();

        m_ItemInfo.objNfting.SetActive(false);
        m_ItemInfo.OnClickClose();
                
        Debug.LogFormat("OnNftMintFinished");
    }

    public void OnClickRedeem()
    {
        m_ItemInfo.objNfting.SetActive(true);
        QrEncodePanel.ActionClosed += OnActionNftQrClosed;
        MonoSingleton<CommonManager>.instance.m_QrPanel.Nft_Redeem(m_pSlot.m_pItem);
    }

    /// <summary>
    /// On success the redeemed item leaves the inventory map and the NFT inventory is re-requested,
    /// whose callback rebuilds the grid; the busy mark and popup close either way.
    /// </summary>
    public void OnNftRedeemFinished(bool bSuccess)
    {
        if (bSuccess == true)
        {
            MonoSingleton<DataManager>.instance.mapInven.Remove(m_pSlot.m_pItem.nSn);
            UpdateNft();

            Debug.LogFormat("OnClickMint : {0}, {1}", m_pSlot.m_pItem.nItemNo, m_pSlot.m_pItem.nSn);
        }

        m_ItemInfo.objNfting.SetActive(false);
        m_ItemInfo.OnClickClose();
    }
}
