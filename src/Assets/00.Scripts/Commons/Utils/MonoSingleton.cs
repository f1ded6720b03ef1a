/*
 * Caches one instance per T in a static field; once it is destroyed it compares equal to null, and
 * the next access searches again, inactive objects included. Only a newly created object is kept
 * across scene loads.
 */
using UnityEngine;

// 씬에 있는 인스턴스를 찾고, 없으면 처음 사용할 때 만든다.
public class MonoSingleton<T> : MonoBehaviour where T : MonoBehaviour
{
    static T m_instance;

    public static T instance
    {
        get
        {
            if (m_instance == null)
            {
                m_instance = FindObjectOfType<T>(true);
                if (m_instance == null)
                {
                    GameObject obj = new GameObject(typeof(T).Name);
                    DontDestroyOnLoad(obj);
                    m_instance = obj.AddComponent<T>();
                }
            }
            return m_instance;
        }
    }
}
