/*
 * Rolls one die so it comes to rest showing nValue, which is set from outside. Throw drops it as a
 * trigger; the first trigger contact sets its height to 0.3, turns it to the result face and kicks
 * it with random torque and an upward force. After SETTLE_TIME, SnapToValue waits for the body to
 * nearly stop and freezes it, and if the top face is not nValue, CoSmoothSnap rotates it there.
 * m_nThrowSeq rises with each throw, so delayed calls and snaps left from an older throw stop.
 */
using UnityEngine;
using System.Collections;

public class DiceControl : MonoBehaviour
{
	public Material[] materials;
	public MeshRenderer mrDice;
	public GameObject objBounceFx;

	[Tooltip("던진 뒤 서버 값으로 최종 스냅·회전 고정까지의 대기 시간(초). 주사위가 멈추는 시점에 맞춤")]
	public float SETTLE_TIME = 0.8f;
	[Tooltip("착지 후 결과 면으로 보정 회전하는 시간(초). 짧을수록 빠르게 휙 바뀜(조작 느낌↓). 0이면 즉시 스냅")]
	public float SNAP_DURATION;
	[Tooltip("(현재 미사용) 보이는 면이 결과와 같으면 회전 생략하는 방식으로 변경됨. GetTopValue() 판정 참조")]
	public float SNAP_ANGLE_THRESHOLD = 15f;

	/// <summary>
	/// Index i is the rotation that puts value i+1 on top.
	/// </summary>
	private Vector3[] ANGLE = new Vector3[6] {
		new Vector3(180, 0, 0),
		new Vector3(270, 0, 0),
		new Vector3(0, 0, 270),
		new Vector3(0, 0, 90),
		new Vector3(90, 0, 0),
		new Vector3(0, 0, 0)
	};

	public int nValue { get; set; }

	private Collider colCube;
	private Rigidbody rigidCube;

	public int nRandAngle;
	public int nRandHeight;
	private bool m_bDouble;
	private int m_nThrowSeq;  // 던질 때마다 증가 — 이전 시퀀스 스냅 코루틴 무효화

	void Awake()
    {
		nValue = 1;
		colCube = this.transform.GetComponent<Collider>();
		rigidCube = this.transform.GetComponent<Rigidbody>();
	}

	// 주사위를 굴린다: 트리거로 떨어뜨리고 SETTLE_TIME 뒤 서버 값(nValue) 면으로 맞춘다. bDouble이면 더블 찬스 재질
	public void Throw(bool bDouble)
	{
		m_bDouble = bDouble;
		int nSeq = ++m_nThrowSeq;

		// Material 1 is used for a double throw, 0 otherwise.
		mrDice.material = materials[m_bDouble ? 1 : 0];
		objBounceFx.SetActive(false);

		rigidCube.isKinematic = false;
		colCube.isTrigger = true;
		this.transform.localPosition = Vector3.zero;
		this.transform.localEulerAngles = new Vector3(UnityEngine.Random.Range(0f, 360f), UnityEngine.Random.Range(0f, 360f), UnityEngine.Random.Range(0f, 360f));

		CoroutineUtils.DelaySecondsRoutine(() => { if (nSeq == m_nThrowSeq) SnapToValue(); }, SETTLE_TIME);
	}

	private void SnapToValue()
	{
		// 물리가 아직 움직이는 중(또는 너무 빠른 호출)이면 멈출 때까지 재시도 — 멈추자마자 스냅
		if (!rigidCube.isKinematic && (rigidCube.linearVelocity.sqrMagnitude > 0.04f || rigidCube.angularVelocity.sqrMagnitude > 0.05f))
		{
			int nSeq = m_nThrowSeq;
			CoroutineUtils.DelaySecondsRoutine(() => { if (nSeq == m_nThrowSeq) SnapToValue(); }, 0.1f);
			return;
		}

		colCube.isTrigger = false;
		rigidCube.linearVelocity = Vector3.zero;
		rigidCube.angularVelocity = Vector3.zero;
		rigidCube.isKinematic = true;

		int nTopValue = GetTopValue();
		// 이미 결과 면이 맞아 보이면 회전 없이 정지(연출 끝)
		if (nTopValue == nValue)
			return;

		if (!Global.IS_SERVICE)
			LobbyManager.instance.m_ChatWindow.AddSystemMsg(string.Format("[Dice] {0} → {1}", nTopValue, nValue));

		StartCoroutine(CoSmoothSnap(m_nThrowSeq));
		// 서버 값과 클라이언트 물리가 다른 면을 골랐을 때 진단 로그(실기기에서 재현 시 원인 추적용)
		WebSocketManager.instance.Send_TraceClient(string.Format("Dice ({0}→{1}) r{2} h{3} [{4}]", nTopValue, nValue, nRandAngle, nRandHeight, Global.eFLATFORM), 1);
	}

	// 물리가 끝난 자세를 보고, 가장 위로 향한 면으로 현재 보이는 값을 추정한다.
	private int GetTopValue()
	{
		int nBest = nValue;
		float fBestUp = -2f;
		// For each face, undoing its result rotation gives that face's direction on the die, and
		// the current rotation turns it into place. The face pointing most upward wins; the start
		// value of -2 is below any dot product, so the first face always counts.
		for (int i = 0; i < 6; ++i)
		{
			Vector3 vFace = this.transform.localRotation * (Quaternion.Inverse(Quaternion.Euler(ANGLE[i])) * Vector3.up);
			float fUp = Vector3.Dot(vFace, Vector3.up);
			if (fUp > fBestUp) { fBestUp = fUp; nBest = i + 1; }
		}
		return nBest;
	}

	private IEnumerator CoSmoothSnap(int nSeq)
	{
		Quaternion qTo = Quaternion.Euler(ANGLE[nValue - 1]);
		// A SNAP_DURATION of 0 or less jumps straight to the result rotation.
		if (SNAP_DURATION <= 0f)
		{
			this.transform.localRotation = qTo;
			yield break;
		}
		Quaternion qFrom = this.transform.localRotation;
		float t = 0f;
		float DUR = SNAP_DURATION;
		while (t < DUR)
		{
			if (nSeq != m_nThrowSeq) yield break;
			t += Time.deltaTime;
			this.transform.localRotation = Quaternion.Slerp(qFrom, qTo, t / DUR);
			yield return null;
		}
		this.transform.localRotation = qTo;
	}

	void OnTriggerEnter(Collider other)
    {
		if (!colCube.isTrigger)
			return;

		// Clearing the trigger makes this run once per throw.
		colCube.isTrigger = false;

		Vector3 vPos = this.transform.position;
		vPos.y = 0.3f;
		this.transform.position = vPos;
		this.transform.localEulerAngles = ANGLE[nValue - 1];

		rigidCube.linearVelocity = Vector3.zero;

		float fRandTorque = UnityEngine.Random.Range(-1000f, 1000f);
		float fRandTorque2 = UnityEngine.Random.Range(-1000f, 1000f);
		this.rigidCube.AddTorque(new Vector3(fRandTorque, fRandTorque, fRandTorque2));

		var vForce = Vector3.up * 250.0f;
		this.rigidCube.AddForce(vForce);
		objBounceFx.SetActive(true);
	}
}
