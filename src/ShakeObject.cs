/*
 * Each shake moves x and y by a random offset of up to fMagnitude every frame for fDuration
 * seconds of game time, then puts back the position saved when it started.
 */
using UnityEngine;
using System.Collections;

/// <summary>
/// Shakes its transform (the camera) briefly around where it was, then puts it back.
/// </summary>
public class ShakeObject : MonoBehaviour {

	[SerializeField]	protected float fDuration = 0.3f;
	[SerializeField]	protected float fMagnitude = 0.1f;

	protected bool bShaking = false;
	protected Vector3 v3Origin;

	public void DoShake()
	{
		// Restore first: the new Shake saves the current position as its origin, so without this
		// the object would keep the last offset.
		if (bShaking)
		{
			StopAllCoroutines();
			transform.localPosition = v3Origin;
		}
		StartCoroutine(Shake());
	}

	IEnumerator Shake()
	{
		bShaking = true;
		v3Origin = transform.localPosition;
		float ftick = 0;
		while (ftick < fDuration)
		{
			transform.localPosition = v3Origin + new Vector3(Random.Range(-1f, 1f) * fMagnitude, Random.Range(-1f, 1f) * fMagnitude, 0);
			// Scaled time: with timeScale 0 the loop never ends.
			ftick += Time.deltaTime;
			yield return null;
		}
		transform.localPosition = v3Origin;
		bShaking = false;
	}
}
