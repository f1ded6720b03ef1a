/*
 * Plays pooled chip-flight effects as coroutines. Awake creates two pools, each with three
 * instances under its own parent. coBetting and coGetInChip each take an object from a pool, place
 * it, play the fly sound, wait a fixed time and return it. WorldToParentLocal converts a target's
 * position into a parent's local space across cameras of different layers.
 */
using System.Collections;
using UnityEngine;

public class EffectManager : MonoSingleton<EffectManager>
{
    public Transform transCloneRoot;
    public GameObject prefabChip;
    GameObjectPool m_poolChip;

    public Transform transCloneOverlay;
    public GameObject pfGetInChip;
    GameObjectPool m_poolGetInChip;

    void Awake()
    {
        // The pools exist only after Awake, so starting either effect coroutine before then would
        // use a null pool.
        m_poolChip = new GameObjectPool(prefabChip, 3, transCloneRoot);
        m_poolGetInChip = new GameObjectPool(pfGetInChip, 3, transCloneOverlay);
    }

    IEnumerator freeObjectCoroutine(GameObject obj, float fTime)
    {
        yield return new WaitForSeconds(fTime);
        GameObjectPool.freeObject(obj);
        yield break;
    }

    /// <summary>
    /// Hides the object and moves it back under the clone root, whichever parent it had.
    /// </summary>
    public void OnReleaseEffect(GameObject obj)
    {
        obj.SetActive(false);
        obj.transform.parent = transCloneRoot;
    }

    public IEnumerator coBetting(Vector3 vFrom, Vector3 vTo, double fAddBetChip)
    {
        SoundManager.instance.PlayEffect(eSound.CHIP_FLY);
        GameObject obj = m_poolChip.GetNextObject();
        obj.GetComponent<ChipMove>().InitSet(vFrom, vTo, fAddBetChip);
        // The chip is freed after a fixed 0.5 seconds, whatever state its movement has reached.
        yield return new WaitForSeconds(0.5f);
        GameObjectPool.freeObject(obj);
    }

    public IEnumerator coGetInChip(Transform tFrom, Transform tTo)
    {
        GameObject obj = m_poolGetInChip.GetNextObject();
        obj.transform.localPosition = WorldToParentLocal(obj.transform.parent, tFrom);
        // Find returns null when there is no child named Goal, and the next line would then throw.
        Transform t = obj.transform.Find("Goal");
        t.localPosition = WorldToParentLocal(t.parent, tTo);
        SoundManager.instance.PlayEffect(eSound.CHIP_FLY);
        yield return new WaitForSeconds(3f);
        GameObjectPool.freeObject(obj);
    }

    private Vector3 WorldToParentLocal(Transform parent, Transform target)
    {
        Camera targetCam = NGUITools.FindCameraForLayer(target.gameObject.layer);
        Camera parentCam = NGUITools.FindCameraForLayer(parent.gameObject.layer);

        // If either camera cannot be found, this falls back to a direct inverse transform, which
        // keeps the world z value.
        if (targetCam == null || parentCam == null)
        {
            return parent.InverseTransformPoint(target.position);
        }

        // The target camera converts to screen space and the parent camera converts back to world
        // space, so positions line up across layers; z is cleared to keep the effect flat in the
        // UI plane.
        Vector3 pos = targetCam.WorldToScreenPoint(target.position);
        Vector3 converted = parentCam.ScreenToWorldPoint(pos);
        Vector3 localPos = parent.InverseTransformPoint(converted);
        localPos.z = 0;
        return localPos;
    }
}
