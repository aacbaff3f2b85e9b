/*
 * Every frame, mTrans is placed at the target's position, negated when bMoveInverse is set, while
 * mTrans keeps its own z; Start disables the component if no target is set.
 */
using UnityEngine;

public class WrapperFollowTarget : MonoBehaviour
{
	public Transform target;
	[SerializeField] Transform mTrans;

	[SerializeField] bool bMoveInverse = true;
	public bool disableIfInvisible = true;
	bool mIsVisible = false;

	void Start ()
	{
		if (target == null)
		{
			Debug.LogError("Expected to have 'target' set to a valid transform", this);
			enabled = false;
		}
	}

	void Update ()
	{
		Vector3 v3Valocity = target.position;
		if(bMoveInverse)
			v3Valocity *= -1;
		v3Valocity.z = mTrans.position.z;
		mTrans.position = v3Valocity;
	}
}
