using UnityEngine;
using SelroLin;

/// <summary>
/// Reuse-grid cell for one dungeon difficulty (rDgDiffData): level, artifact and box rewards, and a
/// start button that is off until the level is playable.
/// </summary>
public class DgDiffItem : UIReuseScrollViewCell {

	protected int iDiff = -1;
	protected DungeonMgr dungeonMgr;

	/*	UI Contents	*/
	[SerializeField]	protected UILabel lblDiff;
	[SerializeField]	protected UILabel lblRewArtf;
	[SerializeField]	protected UILabel lblRewEBox;
	[SerializeField]	protected UILabel lblSubType;
	[SerializeField]	protected UISprite sprEBox;
	[SerializeField]	protected UIButtonIV btnStart;
	[SerializeField]	protected UILabel lblStartBtn;
	[SerializeField]	protected GameObject goLock;

	public void SetDungeonMgr(DungeonMgr mgr)
	{
		dungeonMgr = mgr;
	}

	public void Localization()
	{
		lblStartBtn.text = LocalizationText.GetText("all_open");
	}

	public void SetSound(AudioSource ascommon)
	{
		btnStart.asBtnPressed = ascommon;
	}

	public void SetAtlas(UIAtlas atlas)
	{
		sprEBox.atlas = atlas;
	}

	public override void UpdateData(IReuseCellData item)
	{
		base.UpdateData(item);
		rDgDiffData data = item as rDgDiffData;
		if (data == null)
			return;

		// Diff is 1-based for display; DungeonMgr takes the 0-based level.
		iDiff = data.Diff - 1;
		lblDiff.text = string.Format(LocalizationText.GetText("all_diff"), data.Diff);
		lblRewArtf.text = string.Format("+{0}", data.RewardArtf);
		lblRewEBox.text = string.Format(LocalizationText.GetText("all_cnteablank"), data.RewardEBox);
		sprEBox.spriteName = Global.arStrEBox[data.EBoxType];
		// SubType 0 marks physical immunity and 1 magic immunity, as on the result popup.
		switch (data.SubType)
		{
			case 0:
				lblSubType.gameObject.SetActive(true);
				lblSubType.color = Global.CLR_DUNGEON[0];
				lblSubType.text = LocalizationText.GetText("skill_physicimm");
				break;
			case 1:
				lblSubType.gameObject.SetActive(true);
				lblSubType.color = Global.CLR_DUNGEON[1];
				lblSubType.text = LocalizationText.GetText("skill_magicimm");
				break;
			default:
				lblSubType.gameObject.SetActive(false);
				break;
		}
		btnStart.IsEnabled = data.Playable;
		goLock.SetActive(!data.Playable);
	}

	public void BtnStartPressed()
	{
		dungeonMgr.BtnDgDiffPressed(iDiff);
	}
}
