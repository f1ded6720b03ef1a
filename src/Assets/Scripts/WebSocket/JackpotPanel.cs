/*
 * Shows broadcast lucky results and jackpot wins one at a time from two queues filled by
 * AddLuckyResult and AddJackpot. Update hides the banner once its display time has passed. While
 * the banner is hidden, Update dequeues the next item, taking lucky results first. Jackpots wait
 * while no room info is loaded. A jackpot's scale, display time and sound depend on the prize's
 * digit count relative to the room's maximum chip length.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class JackpotPanel : MonoBehaviour
{
    [System.Serializable]
    public class cLucky
    {
        public UILabel labelRank;
        public UILabel labelName;
        public UILabel labelPrize;
    }

    public GameObject objRoot;
    public Transform transScaleRoot;
    public UI2DSprite sprBg;

    public UILabel labelName;
    public UILabel labelBlock;
    public UILabel labelPrize;
    public GameObject objBigEffect;

    public GameObject objJackRoot;
    public GameObject objLuckyRoot;
    public cLucky[] m_Luckys;

    Queue<pktLucky_BroadResult> m_QueueLucky = new Queue<pktLucky_BroadResult>();
    Queue<pktJackpot> m_QueueJackpot = new Queue<pktJackpot>();
    /// <summary>
    /// Timing uses Time.realtimeSinceStartup, so display time ignores timeScale.
    /// </summary>
    float m_fShowStartTime;
    float m_fShowTime;

    Camera uiCamera;
    void Start()
    {
        uiCamera = NGUITools.FindCameraForLayer(gameObject.layer);
    }

    public void AddLuckyResult(pktLucky_BroadResult pkt)
    {
        m_QueueLucky.Enqueue(pkt);
    }
    public void AddJackpot(pktJackpot pkt)
    {
        m_QueueJackpot.Enqueue(pkt);
    }

    void Update()
    {
        if (objRoot.activeSelf)
        {
            if (m_fShowStartTime + m_fShowTime < Time.realtimeSinceStartup)
            {
                objRoot.SetActive(false);
            }
        }
        else
        {
            // The lucky queue has priority; a jackpot shows only when no lucky result is waiting.
            if (m_QueueLucky.Count > 0)
            {
                pktLucky_BroadResult pkt = m_QueueLucky.Dequeue();
                // Rows beyond the packet's user list show their position as the rank, with an
                // empty name and prize.
                int nUserCount = (pkt.pUsers != null) ? pkt.pUsers.Length : 0;
                for (int i = 0; i < m_Luckys.Length; i++)
                {
                    m_Luckys[i].labelRank.text = (i < nUserCount) ? pkt.pUsers[i].nRank.ToString() : (i + 1).ToString();
                    m_Luckys[i].labelName.text = (i < nUserCount) ? pkt.pUsers[i].szName : "";
                    m_Luckys[i].labelPrize.text = (i < nUserCount) ? pkt.pUsers[i].nPrizeMine.ToString("N0") : "";
                }
                m_fShowTime = 5f;
                m_fShowStartTime = Time.realtimeSinceStartup;

                objLuckyRoot.SetActive(true);
                objJackRoot.SetActive(false);
                objRoot.SetActive(true);
            }
            else if (m_QueueJackpot.Count > 0)
            {
                pktRoom pRoom = MonoSingleton<DataManager>.instance.pROOM;
                // Without room info the jackpot stays queued and is retried next frame.
                if (pRoom == null || pRoom.pInfo == null) return;

                pktJackpot pkt = m_QueueJackpot.Dequeue();

                labelName.text = pkt.szName;
                labelBlock.text = MonoSingleton<TableManager>.instance.GetTbBlockExp(pkt.nBlockNo);
                labelPrize.text = pkt.nPrizeChip.ToString("N0");
                // The big effect shows when the prize is at least ten times the room maximum.
                objBigEffect.SetActive(pkt.nPrizeChip >= pRoom.pInfo.nMaxChip * 10);

                // Prize digit count minus (room max length minus 3), e.g. prize 1234567 (7 digits)
                // with nMaxChipLen 6 gives 4.
                int nLen = pkt.nPrizeChip.ToString().Length - (pRoom.pInfo.nMaxChipLen - 3);
                // e.g. nLen 4 gives 0.8, 6 gives 1.0 and 9 gives 1.3; the result is clamped to
                // 0.3–1.5.
                float fScale = Mathf.Clamp(1f - ((6 - nLen) / 10f), 0.3f, 1.5f);
                transScaleRoot.localScale = new Vector3(fScale, fScale, fScale);

                // Shown for nLen seconds, at least 3; the sound plays from nLen 5.
                m_fShowTime = Mathf.Max(nLen, 3);
                m_fShowStartTime = Time.realtimeSinceStartup;

                if (nLen >= 5)
                {
                    MonoSingleton<SoundManager>.instance.PlayEffect(eSound.JACKPOT);
                }

                if (uiCamera == null)
                {
                    uiCamera = NGUITools.FindCameraForLayer(gameObject.layer);
                }

                if (uiCamera != null)
                {
                    // Room below: half the screen height minus 600 minus the scaled background,
                    // e.g. 960 - 600 - 200 = 160, so y becomes 600 + 80 = 680.
                    float fBottomRemained = ((uiCamera.pixelRect.height / 2f) - 600 - ((transform.localScale.y * sprBg.height)));
                    Vector3 pos = transform.localPosition;

                    pos.y = 600 + Mathf.Max(fBottomRemained / 2.0f, 0.0f);

                    transform.localPosition = pos;
                }

                objLuckyRoot.SetActive(false);
                objJackRoot.SetActive(true);
                objRoot.SetActive(true);
            }
        }
    }
}
