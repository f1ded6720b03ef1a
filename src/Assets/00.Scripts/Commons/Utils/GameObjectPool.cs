/*
 * Treats an inactive copy as free: GetNextObject reactivates the first one it finds in its list or
 * adds a new child, and freeObject or ClearAllInstance return copies by deactivating them.
 */
using System.Collections.Generic;
using UnityEngine;

// prefab 복사본을 parent 아래에 모아 두고 다시 쓴다.
public class GameObjectPool
{
    GameObject m_prefab;
    Transform m_parent;
    List<GameObject> m_objects = new List<GameObject>();

    public GameObjectPool(GameObject prefab, int initialCount, Transform parent)
    {
        m_prefab = prefab;
        m_parent = parent;
        for (int i = 0; i < initialCount; i++)
            freeObject(CreateObject());
    }

    GameObject CreateObject()
    {
        GameObject obj = NGUITools.AddChild(m_parent.gameObject, m_prefab);
        m_objects.Add(obj);
        return obj;
    }

    public GameObject GetNextObject()
    {
        // Destroyed copies compare equal to null and are skipped; only ClearAllInstance drops them
        // from the list.
        GameObject obj = m_objects.Find(x => x != null && !x.activeSelf) ?? CreateObject();
        obj.SetActive(true);
        return obj;
    }

    public static void freeObject(GameObject obj)
    {
        obj.SetActive(false);
    }

    public void ClearAllInstance()
    {
        m_objects.RemoveAll(x => x == null);
        foreach (GameObject obj in m_objects)
            freeObject(obj);
    }
}
