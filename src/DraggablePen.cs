using UnityEngine;

/// <summary>
/// The pen of the kano signing minigame. The player drags it; let go far enough from where it
/// started, it counts as signed and tells KanoMgr.
/// </summary>
public class DraggablePen : MonoBehaviour {

	[SerializeField]	protected KanoMgr kanoMgr;
	/// <summary>
	/// Drag distance (local units) that completes the signature.
	/// </summary>
	[SerializeField]	protected float fSignDistance = 200f;

	protected bool bInit = false;
	protected Vector3 v3Start;

	/// <summary>
	/// Puts the pen back where it started.
	/// </summary>
	public void ResetDrag()
	{
		if (!bInit)
		{
			bInit = true;
			v3Start = transform.localPosition;
		}
		transform.localPosition = v3Start;
	}

	// NGUI drag event
	void OnDrag(Vector2 delta)
	{
		transform.localPosition += new Vector3(delta.x, delta.y, 0);
	}

	// NGUI press event: on release, a long enough drag signs, a short one puts the pen back.
	void OnPress(bool pressed)
	{
		if (pressed)
			return;
		if (Vector3.Distance(transform.localPosition, v3Start) >= fSignDistance)
			kanoMgr.KanoPenPressed();
		else
			transform.localPosition = v3Start;
	}
}
