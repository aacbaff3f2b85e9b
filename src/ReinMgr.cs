using UnityEngine;
using CielaSpike;
using ScottGarland;

/// <summary>
/// Rebirth at the end of a world. When the last stage of a world is won (or an offline run passes
/// it), GameMgr either rebirths at once (auto rebirth on) or asks here for the worldmap prompt;
/// the rebirth menu button opens the same prompt at any stage. A rebirth grants rebirth points for
/// the stage reached, sets the world and starts it again from stage 1.
/// </summary>
public class ReinMgr : MonoBehaviour
{
	/// <summary>
	/// Reward type AdsMgr reports back for the rebirth ad (ReinAdsComplete / ReinAdsFail).
	/// </summary>
	protected const int I_ADS_REIN = 7;
	/// <summary>
	/// Item type of rebirth points, as logged with the ad.
	/// </summary>
	protected const int I_ITEM_REINPOINT = 3;

	// Point types of DataMgr.GetAvailReinPoint: the plain rebirth and the one after an ad.
	protected const int I_REIN_NORMAL = -1;
	protected const int I_REIN_ADS = 2;

	#region "Manager Component"
	[Header("Manager Component")]
	[SerializeField] protected GameMgr gameMgr;
	[SerializeField] protected GameUIMgr gameUIMgr;
	[SerializeField] protected ConnectDBMgr connectDBMgr;
	[SerializeField] protected AdsMgr adsMgr;
	[SerializeField] protected AchieveMgr achieveMgr;
	[SerializeField] protected DailyQuestMgr dailyQuestMgr;
	#endregion

	#region "UI"
	[Space(5), Header("UI")]
	[SerializeField] protected GameObject goPanelWorldmap;
	[SerializeField] protected UILabel lblWorldmap;
	[SerializeField] protected UILabel lblReinPoint;
	[SerializeField] protected UILabel lblReinPointAds;
	#endregion

	// Ignores the prompt's buttons while an ad or a rebirth is under way.
	protected bool bLoading = false;

	protected void Start()
	{
		goPanelWorldmap.SetActive(false);
	}

	/// <summary>
	/// The worldmap prompt: the world the rebirth leads to and the points it gives, plain and with
	/// the ad bonus.
	/// </summary>
	public void SetWorldmapPlay(bool bshow)
	{
		bLoading = false;
		if (!bshow)
		{
			gameUIMgr.ClosePanelWorldmap(goPanelWorldmap);
			return;
		}

		lblWorldmap.text = string.Format("EP{0:0}", GetReinWorldmap());
		lblReinPoint.text = DataMgr.Instance.GetAvailReinPoint(DataMgr.playData.Stage, I_REIN_NORMAL).ToStringFormat();
		lblReinPointAds.text = DataMgr.Instance.GetAvailReinPoint(DataMgr.playData.Stage, I_REIN_ADS).ToStringFormat();
		gameUIMgr.OpenPanelWorldmap(goPanelWorldmap);
	}

	/// <summary>
	/// The rebirth menu button: the worldmap prompt before the end of a world too.
	/// </summary>
	public void BtnReinMenuPressed()
	{
		SetWorldmapPlay(true);
	}

	/// <summary>
	/// Auto rebirth into the same world (a world below the highest one reached is replayed).
	/// </summary>
	public void CurWorldmapPlay()
	{
		Rein(I_REIN_NORMAL, DataMgr.playData.CurWorldmap);
	}

	/// <summary>
	/// Auto rebirth from the highest world reached into the next one; the last world is replayed.
	/// </summary>
	public void NextWorldmapPlay()
	{
		Rein(I_REIN_NORMAL, GetNextWorldmap());
	}

	/// <summary>
	/// The prompt's rebirth button: the same world choice as the auto rebirth.
	/// </summary>
	public void BtnReinPressed()
	{
		if (bLoading)
		{
			return;
		}
		bLoading = true;

		Rein(I_REIN_NORMAL, GetReinWorldmap());
	}

	/// <summary>
	/// The prompt's ad button: the rebirth with the ad bonus follows in ReinAdsComplete.
	/// </summary>
	public void BtnReinAdsPressed()
	{
		if (bLoading)
		{
			return;
		}
		bLoading = true;

		BigInteger bipoint = DataMgr.Instance.GetAvailReinPoint(DataMgr.playData.Stage, I_REIN_ADS);
		adsMgr.ShowRewardAds(AdsMgr.AD_AdMob, I_ADS_REIN, "rein_ads", I_ITEM_REINPOINT, bipoint.ToString());
	}

	public void ReinAdsComplete()
	{
		Rein(I_REIN_ADS, GetReinWorldmap());
	}

	/// <summary>
	/// The ad was skipped or failed: the prompt stays and its buttons work again.
	/// </summary>
	public void ReinAdsFail()
	{
		bLoading = false;
	}

	/// <summary>
	/// The highest world reached leads on to the next one once its MaxStage is reached; any other
	/// world, or a rebirth before the world's last stage, is replayed.
	/// </summary>
	protected int GetReinWorldmap()
	{
		if (DataMgr.playData.CurWorldmap == DataMgr.playData.MaxWorldmap
			&& DataMgr.playData.Stage >= DataMgr.Instance.worldDataList[DataMgr.playData.CurWorldmap - 1].MaxStage)
		{
			return GetNextWorldmap();
		}
		return DataMgr.playData.CurWorldmap;
	}

	protected int GetNextWorldmap()
	{
		if (DataMgr.playData.CurWorldmap >= DataMgr.Instance.worldDataList.Length)
		{
			return DataMgr.playData.CurWorldmap;
		}
		return DataMgr.playData.CurWorldmap + 1;
	}

	/// <summary>
	/// The points are taken for the stage reached, then the records are kept as the rebirth reply
	/// (JsonReinMainData) keeps them: StageRein only rises to the stage, OperatorLevel is one per
	/// 100 best stages from 1. The world is set and played again from stage 1.
	/// </summary>
	protected void Rein(int ireintype, int iworldmap)
	{
		gameUIMgr.ClosePanelWorldmap(goPanelWorldmap);

		BigInteger bipoint = DataMgr.Instance.GetAvailReinPoint(DataMgr.playData.Stage, ireintype);

		if (DataMgr.playData.Stage > DataMgr.playData.StageRein)
		{
			DataMgr.playData.StageRein = DataMgr.playData.Stage;
		}
		DataMgr.playData.OperatorLevel = (int)(DataMgr.playData.StageBest / 100) + 1;
		DataMgr.playData.ReinCount++;
		DataMgr.dailyData.ReinCnt++;

		DataMgr.playData.CurWorldmap = iworldmap;
		if (iworldmap > DataMgr.playData.MaxWorldmap)
		{
			DataMgr.playData.MaxWorldmap = iworldmap;
		}
		DataMgr.Instance.CalcScenarioIndex();

		// Credits the points, refreshes their label and the points achievement.
		gameMgr.AddReinPoint(bipoint);

		connectDBMgr.UpdatePlayData(DataMgr.playData);
		connectDBMgr.UpdateDailyData(DataMgr.dailyData);

		// Achievements: stage count (0), rebirth count (1), operator level (3); daily rebirths (12).
		achieveMgr.ReInitItem(0);
		achieveMgr.ReInitItem(1);
		achieveMgr.ReInitItem(3);
		dailyQuestMgr.ReInitItem(12);
		AnalyticsMgr.EventRein();

		gameMgr.SetScenarioInfo();

		// AnotherStageOne stops GameMgr's own coroutines, so it runs here rather than on GameMgr.
		this.StartCoroutineAsync(gameMgr.AnotherStageOne(1));

		bLoading = false;
	}
}
