/*
 * Switches a group of UI elements between an enabled and a disabled look by setting widget colors,
 * sprite names and which GameObjects are active. SetEnable stores the flag and applies it to each
 * non-null entry of the four serialized arrays, while GetEnable returns the stored flag.
 */
using UnityEngine;

public class UIShowAvail : MonoBehaviour {
	/// <summary>
	/// Stays false until the first SetEnable, so that first call applies the visuals even when the
	/// flag already matches.
	/// </summary>
	protected bool bInit = false;
	[System.Serializable]
	public class sAvailClrItem {
		public UIWidget widget;
		public Color clrEnable;
		public Color clrDisable;
	}
	[System.Serializable]
	public class sAvailSpriteItem {
		public UISprite uisprite;
		public string strEnable;
		public string strDisable;
	}
	[SerializeField]protected sAvailClrItem[] arClrItem;
	[SerializeField]protected sAvailSpriteItem[] arSpriteItem;
	[SerializeField]protected GameObject[] arGoShowEnable;
	[SerializeField]protected GameObject[] arGoShowDisable;
	/// <summary>
	/// Nothing in this class applies this inspector value to the visuals until SetEnable runs.
	/// </summary>
	[SerializeField]protected bool bEnable = true;
	
	public bool GetEnable(){
		return bEnable;
	}
	
	public void SetEnable( bool bable ){
		if( bEnable == bable && bInit ) return;
		bInit = true;
		bEnable = bable;
		
		for( int i = 0; i < arClrItem.Length; i ++ ){
			if( arClrItem[i].widget != null ){
				arClrItem[i].widget.color = bEnable ? arClrItem[i].clrEnable : arClrItem[i].clrDisable;
			}
		}

		for( int i = 0; i < arSpriteItem.Length; i ++ ){
			if( arSpriteItem[i].uisprite != null ){
				arSpriteItem[i].uisprite.spriteName = bEnable ? arSpriteItem[i].strEnable : arSpriteItem[i].strDisable;
			}
		}

		for( int i = 0; i < arGoShowEnable.Length; i ++ ){
			if( arGoShowEnable[i] != null ){
				arGoShowEnable[i].SetActive( bEnable );
			}
		}

		// Inverse of the loop above: SetEnable(false) hides arGoShowEnable objects and shows
		// these.
		for( int i = 0; i < arGoShowDisable.Length; i ++ ){
			if( arGoShowDisable[i] != null ){
				arGoShowDisable[i].SetActive( !bEnable );
			}
		}
	}
}
