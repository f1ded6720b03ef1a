/*
 * Runs a scrolling notice ticker. Each message becomes a label placed right after the previous one
 * on a shared strip. While any label is queued, the strip moves left at 70 units per second.
 * Labels queue in arrival order and are destroyed once they pass the panel's left edge.
 */
using System.Collections.Generic;
using UnityEngine;

public class NoticePanel : MonoBehaviour
{
    public UIPanel panelBoard;
    public Transform transScroll;
    public GameObject pfLabel;

    /// <summary>
    /// Strip-local x where the next label starts; it only grows, so new messages line up behind
    /// those still scrolling.
    /// </summary>
    float fEndPos = 0;

    public class cBoard
    {
        public Transform trans;
        public float fWidth;
    }

    Queue<cBoard> m_BoardQueue = new Queue<cBoard>();
    [System.NonSerialized]
    public cBoard m_pLastBoard;

    float m_fPanelSizeX;

    void Awake()
    {
        // Half the panel width, used as the edge offset in both the placement and the removal
        // checks.
        m_fPanelSizeX = panelBoard.width / 2f;
    }

    public void AddNotice(string szMsg)
    {
        AddBoard(szMsg);
        Debug.Log("> Add Notice  : " + szMsg);
    }

    public void AddBoard(string szMsg)
    {
        GameObject objBoard = NGUITools.AddChild(transScroll.gameObject, pfLabel);
        UILabel uiText = objBoard.GetComponent<UILabel>();
        uiText.text = szMsg;

        cBoard pBoard = new cBoard();

        pBoard.trans = objBoard.transform;
        // The 40 units of padding separate one message from the next.
        pBoard.fWidth = uiText.printedSize.x + 40f;

        m_BoardQueue.Enqueue(pBoard);
        m_pLastBoard = pBoard;
        // A new label starts at the panel's right edge in strip coordinates, or after the last
        // label if that is further right. For example, a half-width of 300 with the strip at -500
        // gives 800.
        fEndPos = Mathf.Max(m_fPanelSizeX - transScroll.localPosition.x, fEndPos);
        Vector3 pos = objBoard.transform.localPosition;
        pos.x = fEndPos;
        objBoard.transform.localPosition = pos;
        fEndPos += pBoard.fWidth;
    }

    private void LateUpdate()
    {
        if (m_BoardQueue.Count <= 0)
            return;

        Vector3 pos = transScroll.localPosition;
        pos.x -= Time.deltaTime * 70f;
        transScroll.localPosition = pos;

        CheckDestroy();
    }

    bool CheckDestroy()
    {
        foreach (cBoard pBoard in m_BoardQueue)
        {
            // A board is finished once its right end lies left of the panel's left edge. At most
            // one board is removed per frame, because the method returns right after Dequeue and
            // so ends the loop over the changed queue.
            if (m_fPanelSizeX + transScroll.localPosition.x + pBoard.trans.localPosition.x + pBoard.fWidth < 0)
            {
                Destroy(pBoard.trans.gameObject);
                m_BoardQueue.Dequeue();
                return true;
            }
        }

        return false;
    }
}
