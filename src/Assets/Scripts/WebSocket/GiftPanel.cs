/*
 * Shows a paged, scrolling list of gifts held in the shared DataManager gift map, along with the
 * player's chip and mileage totals. Open clears the map and requests the first page, but only when
 * the Telegram flag is off and the data manager flags a gift refresh as needed. After that, Update
 * requests the next page each time the scroll view is dragged past its bottom edge. Each response
 * rebuilds the slots from the whole map, and the serial of the last entry becomes the cursor for
 * the next request. Clicking a slot's button sends a receive request, and a failure reloads the
 * list from the start.
 */
using System.Linq;
using UnityEngine;

public class GiftPanel : MonoBehaviour
{
    public GameObject pfSlot;
    public UIScrollView scrollView;
    public UIGrid grid;

    public UILabel labelMyChip;
    public UILabel labelMyMileage;

    /// <summary>
    /// Paging cursor passed to Request_GiftList: 0 fetches from the start, otherwise it holds the
    /// serial of the last gift in the map.
    /// </summary>
    int m_nFromSn;
    /// <summary>
    /// Latch so that one overscroll past the bottom sends one request; it is cleared once the
    /// content is back within bounds.
    /// </summary>
    bool m_bLastLine;

    void Awake()
    {
        m_nFromSn = 0;
    }

    private void OnEnable()
    {
        UpdateAsset();
    }
    public void OnClickClose()
    {
        gameObject.SetActive(false);
    }

    void Update()
    {
        // A negative y offset means the content is pulled beyond its lower limit, i.e. the user
        // scrolled past the last row.
        Vector2 v2 = scrollView.panel.CalculateConstrainOffset(scrollView.bounds.min, scrollView.bounds.max);
        if (v2.y >= 0.0f) m_bLastLine = false;

        if (m_bLastLine == false && v2.y < 0.0f)
        {
            m_bLastLine = true;
            GetData();
        }
    }

    public void Open()
    {
        gameObject.SetActive(true);
        scrollView.ResetPosition();
        if (MonoSingleton<DataManager>.instance.IS_TELEGRAM == false && MonoSingleton<DataManager>.instance.IS_GIFT_REQUEST_NEED == true)
        {
            MonoSingleton<DataManager>.instance.mapGift.Clear();
            m_nFromSn = 0;
            GetData();
        }
    }

    void GetData()
    {
       
        MonoSingleton<WebSocketManager>.instance.Request_GiftList(m_nFromSn, (bool bSuccess) =>
        {
            // An empty map after the response leaves the cursor, the list and the refresh flag
            // unchanged, so the next Open requests again.
            if (MonoSingleton<DataManager>.instance.mapGift.Count > 0)
            {
                // Takes the last entry in the map's enumeration order as the next cursor.
                m_nFromSn = MonoSingleton<DataManager>.instance.mapGift.Last().Value.nSn;

                UpdateList();
                MonoSingleton<LobbyManager>.instance.UpdateGiftNew(false);

                MonoSingleton<DataManager>.instance.IS_GIFT_REQUEST_NEED = false;
            }
        });
    }

    void UpdateList()
    {
        
        // Slots are destroyed and rebuilt from the full map each time, so every page received so
        // far is redisplayed.
        NGUITools.DestroyChildren(grid.transform);

        foreach (var item in MonoSingleton<DataManager>.instance.mapGift)
        {
            GameObject obj = NGUITools.AddChild(grid.transform, pfSlot);
            // The slot is named by the gift serial; OnClickReceiveSlot parses this name and
            // Received finds the slot by it.
            obj.name = item.Value.nSn.ToString();
            GiftSlot slot = obj.GetComponent<GiftSlot>();
            slot.InitSet(item.Value);
            EventDelegate ed = new EventDelegate();
            ed.Set(this, "OnClickReceiveSlot");
            slot.objReceiveBtn.GetComponent<UIButton>().onClick.Add(ed);
        }
        grid.Reposition();

        UpdateAsset();
    }

    public void OnClickReceiveSlot()
    {
        
        // The button's parent is the slot object, whose name is the serial set in UpdateList; a
        // non-numeric name makes ToInt32 throw.
        int nSn = System.Convert.ToInt32(UIButton.current.transform.parent.name);
        MonoSingleton<WebSocketManager>.instance.Request_GiftReceive(nSn, (bool bSuccess) =>
        {
            if (bSuccess == false)
            {
                // Setting the flag makes Open clear the map and reload from serial 0.
                MonoSingleton<DataManager>.instance.IS_GIFT_REQUEST_NEED = true;
                Open();
            }
        });
    }

    /// <summary>
    /// Marks the slot with this serial as received; it does nothing if no child has that name.
    /// </summary>
    public void Received(int nSn)
    {
        Transform trans = grid.transform.Find(nSn.ToString());
        if (trans != null)
        {
            var slot = trans.GetComponent<GiftSlot>();
            slot.Received();
        }
    }

    public void UpdateAsset()
    {
        labelMyChip.text = MonoSingleton<DataManager>.instance.pAsset.nChip.ToString("N0");
        labelMyMileage.text = MonoSingleton<DataManager>.instance.pAsset.nMine.ToString("N0");
    }
}
