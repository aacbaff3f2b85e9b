using UnityEngine;
using SelroLin;

/// <summary>
/// Reuse-grid cell of the ranking list (sRankData): rank, name and score, and a mark on the player's
/// own row.
/// </summary>
public class RankItem : UIReuseScrollViewCell {

	/*	UI Contents	*/
	[SerializeField]	protected UILabel lblRank;
	[SerializeField]	protected UILabel lblName;
	[SerializeField]	protected UILabel lblScore;
	[SerializeField]	protected GameObject goMy;

	public override void UpdateData(IReuseCellData item)
	{
		base.UpdateData(item);
		sRankData data = item as sRankData;
		if (data == null)
			return;

		lblRank.text = string.Format("{0:#,0}", data.Rank);
		lblName.text = data.PlayerName;
		lblScore.text = string.Format("{0:#,0}", data.Score);
		goMy.SetActive(data.MyData);
	}
}
