/*
 * Shows a cover object while callers hold it: a static hold count outlives each instance, and the
 * latest instance (Awake destroys any older one) turns its cover on for each hold and off once
 * releases bring the count below one or a reset zeroes it.
 */
using UnityEngine;

public class CoverMgr : MonoBehaviour
{
	private static CoverMgr _instance = null;
	private static int iHoldCover = 0;

	[SerializeField]
	private GameObject goCover = null;

	void Awake() {
		// 이하 무조건 갱신
		if(null != _instance && false == _instance.Equals(this)) {
			Destroy(_instance.gameObject);
			_instance = null;
		}
		_instance = this;
	}
	
	// Use this for initialization
	void Start ()
	{
		// A cover created while holds are still counted starts visible.
		if(null != goCover && 0 < iHoldCover)
			goCover.SetActive(true);
	}

	protected void CoverOn() {
		if(null != goCover)
			goCover.SetActive(true);
	}

	protected void CoverOff() {
		if(null != goCover)
			goCover.SetActive(false);
	}

	public static void CoverHold() {
		iHoldCover++;

		if(null != _instance)
			_instance.CoverOn();
	}

	public static void CoverRelease() {
		iHoldCover--;

		if(1 > iHoldCover && null != _instance)
			_instance.CoverOff();
	}

	public static void CoverReset() {
		iHoldCover = 0;

		if(null != _instance)
			_instance.CoverOff();
	}
}
