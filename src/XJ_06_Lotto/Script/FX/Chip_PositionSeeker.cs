/*
 * Keeps a particle force field positioned on a named object, so particles are pulled toward it.
 * Start looks the object up once: first under the root transform, then scene-wide by name. Update
 * copies its position every frame.
 */
using UnityEngine;

public class Chip_PositionSeeker : MonoBehaviour
{
    [SerializeField] private string targetName = "GoldPosition";

    private Transform targetTransform;
    private ParticleSystemForceField forceField;

    void Start()
    {
        forceField = GetComponent<ParticleSystemForceField>();

        // 이름으로 Transform 찾기
        targetTransform = transform.root.Find(targetName);

        // 찾지 못했다면 씬 전체에서 검색
        if (targetTransform == null)
        {
            GameObject go = GameObject.Find(targetName);
            if (go != null) targetTransform = go.transform;
        }


        if (targetTransform == null)
        {
            Debug.LogError("'" + targetName + "' not found! Please check the object name.");
            return;
        }
        Debug.Log(string.Format("'{0}' found successfully! : {1}", targetName, targetTransform.position));
    }

    // 매 프레임 포스 필드를 대상 위치로 이동
    void Update()
    {
        if (targetTransform == null || forceField == null) return;
        // If the lookup failed in Start, targetTransform stays null and the field never moves.
        forceField.transform.position = targetTransform.position;
    }
}
