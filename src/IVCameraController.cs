using UnityEngine;

/// <summary>
/// The battle camera. BattleMgr hands it the front line every frame (LateUpdate), which it follows
/// sideways; a stage start snaps it back to the base position, and a scripted move (MoveCam) holds
/// it on a unit until UnmoveCam.
/// </summary>
public class IVCameraController : MonoBehaviour
{
	/// <summary>
	/// Share of the remaining distance covered per second while following.
	/// </summary>
	[SerializeField] protected float fFollowSpeed = 5f;

	// Set by ResetPosition: the camera never goes left of it and keeps its height.
	protected Vector3 v3Base;
	// A scripted move holds the camera; the per-frame follow is ignored until UnmoveCam.
	protected bool bLock = false;

	protected void Awake()
	{
		v3Base = transform.position;
	}

	public void ResetPosition(Vector3 v3pos)
	{
		bLock = false;
		v3Base = v3pos;
		transform.position = new Vector3(v3pos.x, v3pos.y, transform.position.z);
	}

	/// <summary>
	/// bforce jumps to the target (and works while held); otherwise the camera eases towards it.
	/// </summary>
	public void UpdatePosition(Vector3 v3target, bool bforce)
	{
		if (bLock && !bforce)
		{
			return;
		}

		Vector3 v3dest = new Vector3(Mathf.Max(v3target.x, v3Base.x), v3Base.y, transform.position.z);
		if (bforce)
		{
			transform.position = v3dest;
		}
		else
		{
			transform.position = Vector3.Lerp(transform.position, v3dest, Mathf.Clamp01(fFollowSpeed * Time.deltaTime));
		}
	}

	public void MoveCam(Vector3 v3pos)
	{
		UpdatePosition(v3pos, true);
		bLock = true;
	}

	public void UnmoveCam()
	{
		bLock = false;
	}
}
