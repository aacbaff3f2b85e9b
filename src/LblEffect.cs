using UnityEngine;

/// <summary>
/// Floating text (damage, miss, heal, skill name, rebirth-step gain) taken from a pool. The pool
/// picks an inactive one and activates it; the effect rises and fades, then deactivates its
/// GameObject so it can be picked again.
/// </summary>
public class LblEffect : MonoBehaviour {

	[SerializeField]	protected UILabel lblValue;
	[SerializeField]	protected TweenPosition twpEfc;
	[SerializeField]	protected TweenAlpha twaEfc;
	/// <summary>
	/// Label colour per style (normal, critical, or Global.eSubText for sub effects).
	/// </summary>
	[SerializeField]	protected Color[] arClrStyle;
	[SerializeField]	protected float fDelay = 0.1f;
	[SerializeField]	protected float fDuration = 0.8f;

	public void SetValue(string strvalue)
	{
		lblValue.text = strvalue;
	}

	public void SetValueStyle(string strvalue, int istyle)
	{
		lblValue.text = strvalue;
		if (arClrStyle != null && istyle >= 0 && istyle < arClrStyle.Length)
			lblValue.color = arClrStyle[istyle];
	}

	public void SetAddValue(int iadd)
	{
		lblValue.text = string.Format("+{0:#,0}", iadd);
	}

	/// <summary>
	/// Plays after a short delay, then hides itself.
	/// </summary>
	public void PlayEfc()
	{
		StartEfc(fDelay);
	}

	/// <summary>
	/// Plays at once, then hides itself.
	/// </summary>
	public void PlayEfcNow()
	{
		StartEfc(0f);
	}

	protected void StartEfc(float fdelay)
	{
		CancelInvoke("EndEfc");
		if (twpEfc != null)
		{
			twpEfc.delay = fdelay;
			twpEfc.ResetToBeginning();
			twpEfc.PlayForward();
		}
		if (twaEfc != null)
		{
			twaEfc.delay = fdelay;
			twaEfc.ResetToBeginning();
			twaEfc.PlayForward();
		}
		Invoke("EndEfc", fdelay + fDuration);
	}

	public void EndEfc()
	{
		gameObject.SetActive(false);
	}
}
