/*
 * Buffers incoming emoticons and plays them from Update. Type 1 entries each get a slot from
 * m_poolIcon and are handed back to the pool 3.5 seconds later. Every other type shows one premium
 * object at a time, chosen by icon number, and hides it after about 3 seconds.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class EmoticonBoard : MonoBehaviour
{
    public GameObject pfIcon;
    public GameObject[] objPremiums;
    /// <summary>
    /// Type 1 entries wait here; all other types wait in m_QueuePremium.
    /// </summary>
    private Queue m_QueueEmoticon = new Queue();
    private Queue m_QueuePremium = new Queue();

    private GameObjectPool m_poolIcon;
    private GameObject m_objPremium;

    [System.Serializable]
    public class cEmoticon
    {
        public string szName;
        public int nIconNo;
        public int nType;
    }


    void Awake()
    {
        m_poolIcon = new GameObjectPool(pfIcon, 10, transform);
    }

    public void AddEmoticon(cEmoticon pEmoticon)
    {
        if(pEmoticon.nType == 1)
        {
            m_QueueEmoticon.Enqueue(pEmoticon);
        }
        else
        {
            m_QueuePremium.Enqueue(pEmoticon);
        }
    }

    /// <summary>
    /// Seconds left before the shown premium object is hidden; set to 3 when one is activated.
    /// </summary>
    private float m_fWaitTime;
    void Update()
    {
        // At most one regular emoticon is taken per frame, so a burst is spread over several
        // frames.
        if(m_QueueEmoticon.Count > 0)
        {
            GameObject obj = m_poolIcon.GetNextObject();

            StartCoroutine(freeObjectCoroutine(obj, 3.5f));

            cEmoticon pEmoticon = (cEmoticon)m_QueueEmoticon.Dequeue();
            obj.GetComponent<EmoticonSlot>().Set(pEmoticon.nIconNo, pEmoticon.szName);
        }

        if(m_QueuePremium.Count > 0)
        {
            // The next premium entry is taken only when none is on screen, so premium entries play
            // one after another.
            if(m_objPremium == null || !m_objPremium.activeSelf)
            {
                cEmoticon pEmoticon = (cEmoticon)m_QueuePremium.Dequeue();

                // Icon numbers start at 1, so icon 1 maps to objPremiums[0]; a bad number drops
                // that entry, and the return also skips this frame's countdown.
                if(pEmoticon.nIconNo - 1 < 0 || pEmoticon.nIconNo - 1 >= objPremiums.Length)
                {
                    Debug.LogErrorFormat("# Premium Icon No is out of range : {0}", pEmoticon.nIconNo);
                    return;
                }

                m_objPremium    = objPremiums[pEmoticon.nIconNo - 1];

                m_objPremium.SetActive(true);
                m_fWaitTime = 3f;

                m_objPremium.transform.Find("NameLabel").GetComponent<UILabel>().text = pEmoticon.szName;
            }
        }

        // Counts down the visible premium object by frame time.
        if(m_objPremium != null && m_objPremium.activeSelf)
        {
            m_fWaitTime -= Time.deltaTime;

            if(m_fWaitTime < 0f)
            {
                m_objPremium.SetActive(false);
            }
        }
    }

    private IEnumerator freeObjectCoroutine(GameObject obj, float fTime)
    {
        yield return new WaitForSeconds(fTime);
        // Runs after the delay started in Update.
        GameObjectPool.freeObject(obj);
    }
}
