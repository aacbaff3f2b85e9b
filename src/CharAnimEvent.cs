/*
 * Relays parameterless calls to charFSM; attack and AttackFire both call its AttackFire.
 */
using UnityEngine;

public class CharAnimEvent : MonoBehaviour {
	public CharFSM charFSM;
	
	public void AttackSound(){
		charFSM.PlayAttackSound();
	}

	public void AttackFire(){
		charFSM.AttackFire();
	}

	public void attack(){
		charFSM.AttackFire();
	}

	public void skill(){
		charFSM.SkillFire();
	}
}
