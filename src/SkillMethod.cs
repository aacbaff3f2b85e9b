/*
 * Component whose public methods each forward straight to the SkillController set in the
 * Inspector, adding no logic or state of its own. Their zero- or single-int-parameter signatures
 * let them serve as Unity animation event targets.
 */
using UnityEngine;

public class SkillMethod : MonoBehaviour {

	/// <summary>
	/// Must be assigned before any call, because no method checks it for null.
	/// </summary>
	[SerializeField]
	protected SkillController skillController;

	public void StopSkill()
	{
		skillController.StopSkill ();
	}

	public void PlaySkillSound(int index)
	{
		skillController.PlaySkillSound (index);
	}

	public void ShakeCamera()
	{
		skillController.ShakeCamera ();
	}

	public void SetDamage()
	{
		skillController.SetDamage ();
	}

	public void SetSubdamage()
	{
		skillController.SetSubDamage ();
	}

	public void SetSubdamageBtwHp()
	{
		skillController.SetSubDamageBtwHp ();
	}
	/// <summary>
	/// Passes colindex on to the controller's SetDamage(int) overload.
	/// </summary>
	public void SetDamageAt(int colindex)
	{
		skillController.SetDamage (colindex);
	}

	public void SetSubdamage(int colindex)
	{
		skillController.SetSubDamage (colindex);
	}

	public void SetSubdamageBtwHp(int colindex)
	{
		skillController.SetSubDamageBtwHp (colindex);
	}

	public void SetHeal()
	{
		skillController.SetHeal ();
	}

	public void SetBuff1()
	{
		skillController.SetBuff1 ();
	}

	public void SetBuff2()
	{
		skillController.SetBuff2 ();
	}

	public void SetSubEfc1()
	{
		skillController.SetSubEfc1 ();
	}

	public void SetSubEfc2()
	{
		skillController.SetSubEfc2 ();
	}

	public void SetSubEfc3()
	{
		skillController.SetSubEfc3 ();
	}
}
