using UnityEngine;

/// <summary>
/// One dungeon type: name, open weekdays and reward box; its join button goes to DungeonMgr by
/// index and is off on days the dungeon is closed.
/// </summary>
public class DungeonItem : MonoBehaviour {

	protected int iIndex;
	protected DungeonMgr dungeonMgr;

	/*	UI Contents	*/
	[SerializeField]	protected UILabel lblName;
	[SerializeField]	protected UILabel lblDays;
	[SerializeField]	protected UILabel lblReward;
	[SerializeField]	protected UISprite sprEBoxImg;
	[SerializeField]	protected UISprite sprEBoxIcon;
	[SerializeField]	protected UIButtonIV btnJoin;
	[SerializeField]	protected UILabel lblJoinBtn;
	[SerializeField]	protected GameObject goClose;

	public void SetIndex(int idx)
	{
		iIndex = idx;
	}

	public void SetDungeonMgr(DungeonMgr mgr)
	{
		dungeonMgr = mgr;
	}

	public void Localization()
	{
		lblJoinBtn.text = LocalizationText.GetText("all_open");
	}

	public void SetSound(AudioSource ascommon)
	{
		btnJoin.asBtnPressed = ascommon;
	}

	public void SetInfo(string strname, string strdays)
	{
		lblName.text = strname;
		lblDays.text = strdays;
	}

	/// <summary>
	/// Reward box name and its box type, which picks the box image and icon.
	/// </summary>
	public void SetReward(string strreward, int iebox)
	{
		lblReward.text = strreward;
		sprEBoxImg.spriteName = Global.arStrEBoxImg[iebox];
		sprEBoxIcon.spriteName = Global.arStrEBoxIcon[iebox];
	}

	/// <summary>
	/// Open today or not.
	/// </summary>
	public void SetEnable(bool benable)
	{
		btnJoin.IsEnabled = benable;
		goClose.SetActive(!benable);
	}

	public void BtnJoinPressed()
	{
		dungeonMgr.BtnJoinPressed(iIndex);
	}
}
