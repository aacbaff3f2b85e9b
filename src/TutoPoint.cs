/*
 * A tutorial pointer that Awake hides. SetPoint moves it to a local position with one of five
 * preset rotations and shows it; DisablePoint hides it, and DestroyPoint removes the object.
 */
using UnityEngine;

public class TutoPoint : MonoBehaviour
{
	public enum PointAngle
	{
		Normal,
		BottomLeft,
		BottomRight,
		TopLeft,
		TopRight,
	}

	/// <summary>
	/// Indexed by the PointAngle value, so entries must stay in enum order; Normal and TopLeft both
	/// give no rotation.
	/// </summary>
	protected static readonly Quaternion[] arQtRotate = new Quaternion[]
	{
		Quaternion.identity,
		Quaternion.Euler(0,0,110),
		Quaternion.Euler(0,0,170),
		Quaternion.Euler(0,0,0),
		Quaternion.Euler(0,0,-70)
	};

	public Transform trfSelf;
	public GameObject goGroup;

	// Use this for initialization
	void Awake () 
	{
		goGroup.SetActive(false);
	}
	
	public void SetParent(Transform trfparent)
	{
		trfSelf.SetParent(trfparent);
	}

	public void SetPoint(Vector3 v3position, PointAngle angle)
	{
		trfSelf.localPosition = v3position;
		trfSelf.localRotation = arQtRotate[(int)angle];
		goGroup.SetActive(true);
	}

	public bool IsPointOn()
	{
		return goGroup.activeSelf;
	}

	public void DisablePoint()
	{
		goGroup.SetActive(false);
	}

	public void DestroyPoint()
	{
		Destroy(gameObject);
	}
}
