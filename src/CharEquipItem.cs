using UnityEngine;

/// <summary>
/// One equipment slot of the character info (0 weapon, 1 armour, 2 necklace, 3 ring, 4 earring):
/// the worn gear with its effects, or an empty slot. Its buttons equip or take off through CharMgr
/// by slot index.
/// </summary>
public class CharEquipItem : MonoBehaviour {

	/// <summary>
	/// Slot part names, and the effect type of each part's main value (as in the storage gear
	/// info).
	/// </summary>
	protected static readonly string[] arStrPart = { "equip_wp", "equip_am", "equip_nk", "equip_rn", "equip_er" };
	protected static readonly int[] arIGTypeEfc = { 0, 1, 2, 20, 21 };

	protected int iIndex;
	protected CharMgr charMgr;

	/*	UI Contents	*/
	[SerializeField]	protected UISprite sprGearIcon;
	[SerializeField]	protected UISprite sprGearBg;
	[SerializeField]	protected UILabel lblPart;
	[SerializeField]	protected UILabel lblName;
	[SerializeField]	protected UILabel lblEfc;
	[SerializeField]	protected GameObject goEmpty;
	[SerializeField]	protected UIButtonIV btnSet;
	[SerializeField]	protected UIButtonIV btnUnset;

	public void SetIndex(int idx)
	{
		iIndex = idx;
	}

	public void SetCharMgr(CharMgr mgr)
	{
		charMgr = mgr;
	}

	public void Localization()
	{
		if (iIndex >= 0 && iIndex < arStrPart.Length)
			lblPart.text = LocalizationText.GetText(arStrPart[iIndex]);
	}

	public void SetSound(AudioSource ascommon)
	{
		btnSet.asBtnPressed = ascommon;
		btnUnset.asBtnPressed = ascommon;
	}

	public void SetAtlas(UIAtlas atlas)
	{
		sprGearIcon.atlas = atlas;
	}

	/// <summary>
	/// Empty slot of a character with position type iptype: gear can be put on.
	/// </summary>
	public void SetInfo(int iptype)
	{
		sprGearIcon.gameObject.SetActive(false);
		sprGearBg.spriteName = Global.arStr_IconBg[0];
		lblName.text = "-";
		lblEfc.text = "-";
		goEmpty.SetActive(true);
		btnSet.IsEnabled = true;
		btnUnset.gameObject.SetActive(false);
	}

	/// <summary>
	/// Worn gear: name, icon, grade, main effect by gear type and the optional second effect.
	/// </summary>
	public void SetInfo(string strname, string strpath, int istar, int ictype, int igtype, float fefcvalue1, int iefctype2, float fefcvalue2)
	{
		sprGearIcon.gameObject.SetActive(true);
		sprGearIcon.spriteName = strpath;
		sprGearBg.spriteName = Global.arStr_IconBg[istar];
		lblName.text = strname;
		goEmpty.SetActive(false);
		btnSet.IsEnabled = true;
		btnUnset.gameObject.SetActive(true);

		if (igtype < 0 || igtype >= arIGTypeEfc.Length)
		{
			lblEfc.text = "-";
			return;
		}
		string strefc = Singleton<StringMgr>.Instance.GetEfcText(arIGTypeEfc[igtype], fefcvalue1);
		if (iefctype2 >= 0)
			strefc = Singleton<StringMgr>.Instance.CombineAllString(new string[] { strefc, "\n", Singleton<StringMgr>.Instance.GetEfcText(iefctype2, fefcvalue2) });
		lblEfc.text = strefc;
	}

	/// <summary>
	/// Level 1 preview of a character: the slot shows empty and cannot be changed.
	/// </summary>
	public void UnsetInfo(int iptype)
	{
		SetInfo(iptype);
		btnSet.IsEnabled = false;
	}

	public void BtnSetPressed()
	{
		charMgr.BtnGearSetPressed(iIndex);
	}

	public void BtnUnsetPressed()
	{
		charMgr.BtnGearUnsetPressed(iIndex);
	}
}
