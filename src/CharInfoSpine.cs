using UnityEngine;
using Spine.Unity;

/// <summary>
/// The character shown in CharMgr's info panel (and its popup copy). It shows the character's
/// battle animation, taken from DataMgr, which counts a reference per load.
/// </summary>
public class CharInfoSpine : MonoBehaviour
{
	[SerializeField] protected SkeletonAnimator skAnimator;
	[SerializeField] protected Animator animator;

	// Path of the character shown; empty when none is loaded.
	protected string strCharPath = string.Empty;

	/// <summary>
	/// The info panel is refreshed for the same character after every change, so a repeat of the
	/// shown path keeps the loaded asset instead of adding another reference.
	/// </summary>
	public void SetChar(string strpath)
	{
		if (string.IsNullOrEmpty(strpath) || strpath == strCharPath)
		{
			return;
		}

		UnloadChar();

		SkeletonDataAsset skdata = DataMgr.Instance.GetSkDataCharAnim(strpath);
		RuntimeAnimatorController rac = DataMgr.Instance.GetControllerCharAnim(strpath);
		strCharPath = strpath;

		animator.runtimeAnimatorController = rac;
		skAnimator.skeletonDataAsset = skdata;
		// Initialize and Rebind follow the asset swap so the animator binds to the new skeleton.
		skAnimator.Initialize(true);
		animator.Rebind();
	}

	/// <summary>
	/// Drops the shown character and its reference; DataMgr frees the bundle later.
	/// </summary>
	public void UnloadChar()
	{
		if (string.IsNullOrEmpty(strCharPath))
		{
			return;
		}

		skAnimator.skeletonDataAsset = null;
		animator.runtimeAnimatorController = null;
		DataMgr.Instance.UnloadAssetCharAnim(strCharPath);
		strCharPath = string.Empty;
	}
}
