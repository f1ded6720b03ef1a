/*
 * Starts a three-dice roll from server data and offers a repeated test roll. StartDice reads a
 * comma list: the first number turns the whole set around Y, and the next three set each die's
 * parent height. For example, "30,5,6,7" turns the set 30 degrees and sets the dice heights to 5,
 * 6 and 7. Values are stored before Throw, which reads them when the dice land.
 */
using UnityEngine;
using System.Collections;

public class DicePanel : MonoBehaviour
{
	public Transform transRotate;
	public DiceControl[] m_Dices;

	public void StartDice(int[] nValues, string szDiceRand, bool bDouble)
	{
		string[] arrDiceRand = szDiceRand.Split(',');
		int nRandAngle = System.Convert.ToInt32(arrDiceRand[0]);
		transRotate.localEulerAngles = new Vector3(0, nRandAngle, 0);

		for (int i = 0; i < 3; ++i)
		{
			int nRandHigth = System.Convert.ToInt32(arrDiceRand[i + 1]);
			Vector3 vPos = m_Dices[i].transform.parent.localPosition;
			m_Dices[i].transform.parent.localPosition = new Vector3(vPos.x, nRandHigth, vPos.z);
			m_Dices[i].nRandAngle = nRandAngle;
			m_Dices[i].nRandHeight = nRandHigth;

		}

		this.gameObject.SetActive(true);
		m_Dices[0].nValue = nValues[0];
		m_Dices[1].nValue = nValues[1];
		m_Dices[2].nValue = nValues[2];
		
		for (int i = 0; i < 3; ++i)
        {
			m_Dices[i].Throw(bDouble);
        }
	}

	public void Close()
    {
		this.gameObject.SetActive(false);
    }

	public IEnumerator coTest()
    {
		this.gameObject.SetActive(true);

		for (int i = 0; i < 1000; ++i)
		{
			yield return new WaitForSeconds(0.1f);

			// The test throws 4, 5 and 6 a thousand times and logs any run whose resting angles
			// are more than 40 degrees off the matching result angles.
			m_Dices[0].nValue = 4;
			m_Dices[1].nValue = 5;
			m_Dices[2].nValue = 6;

			m_Dices[0].Throw(false);
			m_Dices[1].Throw(false);
			m_Dices[2].Throw(false);

			yield return new WaitForSeconds(4.0f);

			// 확인
			if (IsInvlid(m_Dices[0].transform, new Vector3(0, 0, 90)) ||
				IsInvlid(m_Dices[1].transform, new Vector3(90, 0, 0)) ||
				IsInvlid(m_Dices[2].transform, new Vector3(0, 0, 0)) )
            {
				Debug.LogFormat(">> False : {0}", i);
            }
		}
	}

	bool IsInvlid(Transform trans, Vector3 vRot)
    {
		// Angles above 300 are read as negative, e.g. 350 becomes -10.
		if (Mathf.Abs((trans.localEulerAngles.x > 300 ? trans.localEulerAngles.x - 360 : trans.localEulerAngles.x) - vRot.x) > 40) return true;
		if (Mathf.Abs((trans.localEulerAngles.y > 300 ? trans.localEulerAngles.y - 360 : trans.localEulerAngles.y) - vRot.y) > 40) return true;
		if (Mathf.Abs((trans.localEulerAngles.z > 300 ? trans.localEulerAngles.z - 360 : trans.localEulerAngles.z) - vRot.z) > 40) return true;
		return false;
    }
}
