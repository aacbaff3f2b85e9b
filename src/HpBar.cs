using UnityEngine;

/// <summary>
/// HP bar that follows a unit. The ratio set here is also what CharFSM reads back to work out the
/// unit's HP, so it is kept exactly as set.
/// </summary>
public class HpBar : MonoBehaviour {

	/// <summary>
	/// Point on the unit the bar stays on (CharFSM.GetHpTrf).
	/// </summary>
	public Transform target;

	[SerializeField]	protected UIProgressBar prgHp;

	protected float fValue = 1f;

	void LateUpdate()
	{
		if (target != null)
			transform.position = target.position;
	}

	/// <summary>
	/// HP ratio, 0 to 1.
	/// </summary>
	public void SetValue(float fvalue)
	{
		fValue = fvalue;
		prgHp.value = fvalue;
	}

	public float GetValue()
	{
		return fValue;
	}
}
