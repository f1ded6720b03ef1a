/*
 * Floating lucky bag: while its root is active, Update glides it with SmoothDamp toward a random
 * point in an area centred on the origin, picking a new point on arrival. InitSet shows it with
 * the enabled or disabled look according to the lobby's eligibility check. Clicking sends a lucky
 * shot and shows the shot state; after two seconds the bag root is restored and the bag is hidden.
 */
using UnityEngine;

public class LuckyBag : MonoBehaviour
{
    public GameObject objBagRoot;
    public GameObject objBagEnable;
    public GameObject objBagDisable;
    public GameObject objBagShot;
    public Vector3 areaSize  = new Vector3(1080, 1080, 0);
    /// <summary>
    /// Maximum speed passed to SmoothDamp.
    /// </summary>
    public float speed = 500f;
    public float smoothTime = 0.01f;
    /// <summary>
    /// SmoothDamp's velocity, carried across frames.
    /// </summary>
    private Vector3 velocity = Vector3.zero;
    /// <summary>
    /// Starts as the zero vector, so the first movement heads to the local origin.
    /// </summary>
    private Vector3 targetPosition;

    void Update()
    {
        if (!objBagRoot.activeSelf)
        {
            return;
        }
        transform.localPosition = Vector3.SmoothDamp(transform.localPosition, targetPosition, ref velocity, smoothTime, speed);
        // Within 5 units counts as arrival.
        if (Vector3.Distance(transform.localPosition, targetPosition) < 5f)
        {
            SetNewTarget();
        }
    }
    void SetNewTarget()
    {
        // Each axis is drawn from minus half to plus half of areaSize, e.g. ±540 for the default
        // 1080; z is kept.
        targetPosition = new Vector3(
            Random.Range(-areaSize.x / 2, areaSize.x / 2),
            Random.Range(-areaSize.y / 2, areaSize.y / 2),
            transform.localPosition.z
        );
    }

    public void InitSet(pktLucky_BroadAnnounce pkt)
    {
        gameObject.SetActive(true);

        bool bUsable = MonoSingleton<LobbyManager>.instance.IsValidLuckyUser();
        objBagEnable.SetActive(bUsable);
        objBagDisable.SetActive(!bUsable);
    }

    public void OnClickBag()
    {
        MonoSingleton<WebSocketManager>.instance.Send_LuckyShot();
        // Hiding the root also pauses movement in Update until the delayed callback shows it
        // again.
        objBagRoot.SetActive(false);
        objBagShot.SetActive(true);
        CoroutineUtils.DelaySecondsRoutine(() =>
        {
            objBagRoot.SetActive(true);
            objBagShot.SetActive(false);
            CloseBag();
        }, 2.0f);
    }

    public void CloseBag()
    {
        gameObject.SetActive(false);
    }
}
