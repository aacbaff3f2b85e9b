using UnityEngine;

/// <summary>
/// One skill of the character info ([0] passive, [1] active): icon, name, step and description;
/// greyed out for a character that is not owned.
/// </summary>
public class CharSkillItem : MonoBehaviour {

	/*	UI Contents	*/
	[SerializeField]	protected UISprite sprSkillIcon;
	[SerializeField]	protected UILabel lblSlot;
	[SerializeField]	protected UILabel lblName;
	[SerializeField]	protected UILabel lblStep;
	[SerializeField]	protected UILabel lblDesc;
	[SerializeField]	protected Color clrEnable = Color.white;
	[SerializeField]	protected Color clrDisable = Color.grey;

	public void SetInfo(UIAtlas atlas)
	{
		sprSkillIcon.atlas = atlas;
	}

	/// <summary>
	/// Skill icon, name, slot (0 passive, 1 active), step and description.
	/// </summary>
	public void SetInfo(string strpath, string strname, int islot, int istep, string strdesc)
	{
		sprSkillIcon.spriteName = strpath;
		lblName.text = strname;
		lblSlot.text = LocalizationText.GetText((islot == 0) ? "all_passive" : "all_skill");
		lblStep.text = string.Format("Lv.{0}", istep);
		lblDesc.text = strdesc;
	}

	public void SetSkillEnable(bool benable)
	{
		sprSkillIcon.color = benable ? clrEnable : clrDisable;
		lblName.color = benable ? clrEnable : clrDisable;
		lblDesc.color = benable ? clrEnable : clrDisable;
	}
}
