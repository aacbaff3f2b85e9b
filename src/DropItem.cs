using UnityEngine;

/// <summary>
/// Pooled gold-drop pop-up. BattleMgr activates a free one; it shows at the drop point, then
/// deactivates itself so the pool can reuse it.
/// </summary>
public class DropItem : MonoBehaviour {

	/// <summary>
	/// One look per drop type; only the shown type is active.
	/// </summary>
	[SerializeField]	protected GameObject[] arGoType;
	[SerializeField]	protected TweenPosition twpDrop;
	/// <summary>
	/// Time from the drop to the gold counter starting, returned by ShowEfc.
	/// </summary>
	[SerializeField]	protected float fGoldDelay = 0.5f;
	[SerializeField]	protected float fShowTime = 1.0f;

	/// <summary>
	/// Shows the drop at v3pos lifted by fyoffset and returns the delay after which the gold
	/// counter should start.
	/// </summary>
	public float ShowEfc(Vector3 v3pos, float fyoffset, int itype)
	{
		CancelInvoke("EndEfc");
		transform.position = new Vector3(v3pos.x, v3pos.y + fyoffset, v3pos.z);
		if (arGoType != null)
			for (int i = 0; i < arGoType.Length; i++)
				arGoType[i].SetActive(i == itype);
		if (twpDrop != null)
		{
			twpDrop.ResetToBeginning();
			twpDrop.PlayForward();
		}
		Invoke("EndEfc", fShowTime);
		return fGoldDelay;
	}

	public void EndEfc()
	{
		gameObject.SetActive(false);
	}
}
