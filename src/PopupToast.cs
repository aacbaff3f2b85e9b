/*
 * Shows a message at full opacity and plays an alpha tween delayed by ftime. bPlaying tracks
 * whether the toast is showing.
 */
using UnityEngine;

// PopUp Toast
public class PopupToast : MonoBehaviour
{
	[SerializeField]	UIPanel pnToast;
	[SerializeField]	TweenAlpha twaToast;
	[SerializeField]	UILabel lblToast;

	bool bPlaying;


	public bool IsPlaying()			{	return bPlaying;	}
	
	// Toast 
	public void ShowToast(string strmsg, float ftime)		
	{
		bPlaying			= true;



		lblToast.text		= strmsg;
		
		twaToast.delay		= ftime;
		// Disabling and resetting first makes a repeated toast restart its tween.
		twaToast.enabled	= false;
		twaToast.ResetToBeginning();
		
		pnToast.alpha		= 1;
		
		twaToast.PlayForward();

		gameObject.SetActive( true );
	}
	
	public void HideToast()
	{
		bPlaying			= false;

		
		gameObject.SetActive( false );
	}

}
