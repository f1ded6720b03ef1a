/*
 * Shows a paged, admin-only asset ranking list in an NGUI scroll view. Open selects the saved tab
 * on the next frame, clears the list and requests the first page. Update, the tab toggles and the
 * two order buttons request further pages. Each request sends the current tab, the last rank
 * received, the reverse flag and the live flag. Replies are appended to m_pRankList, and the grid
 * is rebuilt from that list. m_bReady blocks toggle and scroll handling until the first setup has
 * run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class AdminAssetRankPanel : MonoBehaviour
{
    public GameObject pfSlot;
    public UIScrollView scrollView;
    public UIGrid grid;
    public Transform transAdminOrder;
    public Transform transLive;
    public UIToggle[] tgButtons;

    private bool m_bReady = false;
    private int m_nLastRank = 0;
    private bool m_bLastLine = false;
    private int m_eType;
    private bool m_bReverse = false;
    private bool m_bLive = false;

    List<pktAdminAssetRank> m_pRankList = new List<pktAdminAssetRank>();

    void Awake()
    {
        m_eType = PlayerPrefsManager.TAB_ADMIN;
        // The tab number is used as a 1-based index into tgButtons in Open, so it is kept between
        // 1 and the button count. For example, a saved 0 becomes 1.
        m_eType = Mathf.Clamp(m_eType, 1, tgButtons.Length);
    }

    public void Open()
    {
        gameObject.SetActive(true);
        CoroutineUtils.OnNextFrameRoutine(() =>
        {
            tgButtons[m_eType - 1].value = true;
            ClearList(m_eType);
            GetData();

            m_bReady = true;
        });
    }

    public void OnClickClose()
    {
        PlayerPrefsManager.TAB_ADMIN = m_eType;
        gameObject.SetActive(false);
    }

    public void OnToggleAsset()
    {
        if (!m_bReady || !UIToggle.current.value)
            return;

        // Toggle names must hold an integer after the first underscore. For example, "Tab_3" gives
        // tab 3; a name with no underscore throws.
        int nTab = Convert.ToInt32(UIToggle.current.name.Split('_')[1]);
        if (m_eType != nTab)
            ClearList(nTab);

        GetData();

        m_eType = nTab;
    }

    void Update()
    {
        if (!m_bReady)
            return;

        // When the constrain offset's y turns negative, the view has scrolled past the end of the
        // content and the next page is fetched once. m_bLastLine stops repeat requests each frame
        // until the offset returns to zero or above.
        Vector3 offset = scrollView.panel.CalculateConstrainOffset(scrollView.bounds.min, scrollView.bounds.max);
        if (offset.y >= 0f) m_bLastLine = false;
        if (!m_bLastLine && offset.y < 0f)
        {
            m_bLastLine = true;
            GetData();
        }
    }

    void ClearList(int eType)
    {
        m_pRankList.Clear();
        m_eType = eType;
        m_bLastLine = false;
        m_nLastRank = 0;
        scrollView.ResetPosition();
    }

    void GetData()
    {
        WebSocketManager.instance.Request_AdminUserRank(m_eType, m_nLastRank, m_bReverse, m_bLive, (pkt) =>
        {
            if (pkt.pRanks != null && pkt.pRanks.Length > 0)
            {
                m_pRankList.AddRange(pkt.pRanks.ToList());
                // The rank of the last stored entry becomes the paging cursor for the next
                // request. Empty or null replies leave the cursor and the list unchanged.
                m_nLastRank = m_pRankList.Last().nRank;

                if (pkt.pRanks != null)
                    UpdateList();
            }
        });
    }

    void UpdateList()
    {
        // The whole grid is destroyed and rebuilt from every stored entry on each new page.
        NGUITools.DestroyChildren(grid.transform);

        foreach (var pkt in m_pRankList)
        {
            GameObject objNew = NGUITools.AddChild(grid.transform, pfSlot);
            objNew.name = pkt.nRank.ToString();
            objNew.GetComponent<AssetRankSlot>().InitSet(pkt);
        }
        grid.Reposition();
    }

    public void OnClickAdminOrder()
    {
        if (DataManager.instance.IS_ADMIN_USER)
        {
            // The arrow angle is taken from the old flag before it flips: false gives 90 degrees
            // and true gives 270.
            transAdminOrder.localEulerAngles = new Vector3(0f, 0f, m_bReverse ? 270 : 90);
            m_bReverse = !m_bReverse;
            ClearList(m_eType);
            GetData();
        }
    }

    public void OnClickLive()
    {
        if (DataManager.instance.IS_ADMIN_USER)
        {
            
            transLive.localEulerAngles = new Vector3(0f, 0f, m_bLive ? 270 : 90);
            m_bLive = !m_bLive;
            ClearList(m_eType);
            GetData();
        }
    }
}
