/*
 * Lets callers destroy, deactivate or reactivate the GameObject this component sits on.
 */
using UnityEngine;

public class DestroyObject : MonoBehaviour {

	public void DestroySelf(){
		Destroy( this.gameObject );
	}

	public void DisableSelf(){
		this.gameObject.SetActive( false );
	}
	
	public void EnableSelf(){
		this.gameObject.SetActive( true );
	}
}
