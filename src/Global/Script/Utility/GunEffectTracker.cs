using UnityEngine;

/// <summary>
/// URP 환경에서 RenderTexture 기반 3D 플레인의 총구 본 위치를 실시간 추적.
/// 카메라 종류 무관 (Orthographic / Perspective 모두 지원).
/// </summary>
public class GunEffectTracker : MonoBehaviour
{
    [Header("카메라 & RenderTexture")]
    [Tooltip("RenderTexture를 찍는 전용 카메라")]
    public Camera renderCamera;

    [Tooltip("RenderTexture 메터리얼이 적용된 3D 플레인")]
    public GameObject displayPlane;

    [Header("추적 대상")]
    [Tooltip("추적할 3D 오브젝트 (총구 본)")]
    public Transform targetBone;

    [Header("추적 오브젝트")]
    [Tooltip("이펙트를 붙일 빈 GameObject — 총구 위치를 따라다님")]
    public Transform trackerObject;

    [Header("이펙트 설정")]
    [Tooltip("총구 이펙트 프리팹 (선택 — 없으면 trackerObject를 직접 사용)")]
    public GameObject muzzleEffectPrefab;

    [Header("오프셋 조정")]
    [Tooltip("플레인 위 위치 미세 조정 (월드 좌표 기준)")]
    public Vector3 offset = Vector3.zero;

    [Header("디버그")]
    public bool showDebugLog = false;

    // -------------------------------------------------------
    // Private
    // -------------------------------------------------------

    private GameObject _effectInstance;
    private Vector3    _meshLocalSize;   // 플레인 메시의 로컬 크기 (x, z)
    private bool       _initialized;

    // -------------------------------------------------------
    // Unity Lifecycle
    // -------------------------------------------------------

    private void OnEnable()
    {
        // Runs once. If validation fails, it is retried on the next enable, and LateUpdate does
        // nothing until it succeeds.
        if (!_initialized)
            Initialize();
    }

    private void Initialize()
    {
        if (!Validate()) return;

        // -- 플레인 로컬 크기 캐시 --------------------------------
        // displayPlane 스케일이 1,1,1 이면 Mesh Bounds 크기 그대로 사용
        MeshFilter mf = displayPlane.GetComponent<MeshFilter>();
        if (mf != null && mf.sharedMesh != null)
        {
            // Unscaled mesh size. The plane's scale is applied later by TransformPoint.
            _meshLocalSize = mf.sharedMesh.bounds.size;
        }
        else
        {
            // Mesh 없으면 기본 크기로 대체
            _meshLocalSize = new Vector3(10f, 0f, 10f);
            Debug.LogWarning("[GunEffectTracker] MeshFilter를 찾지 못해 기본 크기(10,0,10)를 사용합니다.");
        }

        if (showDebugLog)
            Debug.Log($"[GunEffectTracker] 메시 로컬 크기: {_meshLocalSize}");

        // -- 이펙트 인스턴스 생성 ---------------------------------
        if (muzzleEffectPrefab != null && _effectInstance == null)
            SpawnEffect();

        _initialized = true;
    }

    // LateUpdate: 본 애니메이션 처리 후 실행 — 깜빡임 방지
    private void LateUpdate()
    {
        if (!_initialized) return;
        // References can be cleared after initialization, so they are checked every frame.
        if (renderCamera == null || displayPlane == null ||
            targetBone   == null || trackerObject == null)
            return;

        // Runs after animation so the bone pose is current. If the bone is behind the render
        // camera, the conversion returns the current position minus offset, so the tracker stays
        // put.
        Vector3 worldPos = BoneToPlaneWorldPosition(targetBone.position);
        trackerObject.position = worldPos + offset;

        if (showDebugLog)
            Debug.Log($"[GunEffectTracker] Bone:{targetBone.position}  →  Plane:{worldPos}");
    }

    // -------------------------------------------------------
    // 핵심 변환 함수
    // -------------------------------------------------------
    private Vector3 BoneToPlaneWorldPosition(Vector3 boneWorldPos)
    {
        // 3D 월드 좌표 → RenderCamera 뷰포트 (0~1)
        Vector3 vp = renderCamera.WorldToViewportPoint(boneWorldPos);

        // 카메라 뒤쪽 → 추적 중단
        if (vp.z < 0f)
            return trackerObject.position - offset;

        // 뷰포트 X, Y 를 반전하고 중심 기준(-0.5~0.5)으로 변환
        float nx = 1f - vp.x - 0.5f;
        // Both axes are flipped and centred. Viewport (0.25, 0.75) gives 0.25 and -0.25, so on a
        // 10×10 mesh local is (2.5, 0, -2.5).
        float nz = 1f - vp.y - 0.5f;

        // 뷰포트 → 플레인 로컬 좌표
        Vector3 localPos = new Vector3(
            nx * _meshLocalSize.x,   // X
            0f,                       // Y — 플레인 표면
            nz * _meshLocalSize.z    // Z
        );

        // 로컬 좌표 → 월드 좌표 (플레인 transform 기준)
        Transform planeT = displayPlane.transform;
        // Applies the plane's position, rotation and scale, so the viewport edges land on the
        // plane's edges.
        Vector3 worldPos = planeT.TransformPoint(localPos);

        // 플레인 법선(up) 방향으로 살짝 띄워 Z-fighting 방지
        worldPos += planeT.up * 0.01f;

        return worldPos;
    }

    // -------------------------------------------------------
    // 이펙트 생성
    // -------------------------------------------------------
    private void SpawnEffect()
    {
        // Parented to the tracker so the effect follows it without its own update.
        _effectInstance = Instantiate(muzzleEffectPrefab, trackerObject);
        _effectInstance.transform.localPosition = Vector3.zero;
        _effectInstance.transform.localScale    = Vector3.one;
    }

    // -------------------------------------------------------
    // 공개 API
    // -------------------------------------------------------

    /// <summary>발사 시 Animation Event 또는 코드에서 호출</summary>
    public void PlayMuzzleFlash()
    {
        if (_effectInstance == null) return;

        ParticleSystem ps = _effectInstance.GetComponentInChildren<ParticleSystem>();
        if (ps != null)
        {
            // Clears live particles, including children, so rapid shots restart the flash from the
            // beginning.
            ps.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
            ps.Play();
        }
        else
        {
            // Without a particle system the effect is only activated and stays active.
            _effectInstance.SetActive(true);
        }
    }

    /// <summary>이펙트 표시/숨김</summary>
    public void SetEffectActive(bool active)
    {
        if (_effectInstance != null)
            _effectInstance.SetActive(active);
    }

    // -------------------------------------------------------
    // 유효성 검사
    // -------------------------------------------------------
    private bool Validate()
    {
        if (renderCamera == null)
        {
            Debug.LogError("[GunEffectTracker] Render Camera 미설정");
            return false;
        }
        if (displayPlane == null)
        {
            Debug.LogError("[GunEffectTracker] Display Plane 미설정");
            return false;
        }
        if (targetBone == null)
        {
            Debug.LogError("[GunEffectTracker] Target Bone 미설정");
            return false;
        }
        if (trackerObject == null)
        {
            Debug.LogError("[GunEffectTracker] Tracker Object 미설정");
            return false;
        }
        return true;
    }
}
