/*
 * Builds randomly generated ranking tables at Start and shows them in a reusable scroll grid
 * inside a ranking popup. Each Open method stores a mode number (0 PVP, 1 Daily, 2 Stage, 3 PVE),
 * sets the title, asks gameUIMgr to open the popup, then switches to the top tab. TabTop50 and
 * TabMyRanking swap the tab buttons and call ReInitRank, which refills the grid only when the mode
 * or tab differs from the last fill, remembered in iBefMode and bBefTop.
 */
using UnityEngine;

using System;


public class RankingMgr : MonoBehaviour
{
	private const int I_TOP_RANK = 50;
	private const int I_MY_RANK = 12;	// 본인위로5+나+하위6

	protected bool				bLoading = true;
	/// <summary>
	/// Has no initializer, so it stays 0; with the fields below this gives the values 0 to 5.
	/// </summary>
	public readonly int			iEp1;

	//*** Manager Component
	[Header("Manager Component")]
	 [SerializeField] protected GameUIMgr					gameUIMgr;

	//*** UI
	[Space(5), Header("UI")]
	[SerializeField] private UILabel						lblRankTitle;
	[SerializeField] private GameObject						goBtnTop;
	[SerializeField] private GameObject						goBtnMy;
	[SerializeField] private GameObject						goBtnTopFake;
	[SerializeField] private GameObject						goBtnMyFake;
	//*** Rank Item
	[Space(5), Header("Rank Item")]
	[SerializeField] protected UIReuseScrollView			svRank;
	 [SerializeField] protected UIReuseGrid					rgridRank;

	//*** euipInfo
	private SelroLin.sRankData[]			pvpDatasTop;
	private SelroLin.sRankData[]			pvpDatasMy;
	private SelroLin.sRankData[]			dailyDatasTop;
	private SelroLin.sRankData[]			dailyDatasMy;
	private SelroLin.sRankData[]			clearDatasTop;
	private SelroLin.sRankData[]			clearDatasMy;

	//*** 변수
	private bool            bInit;
	private bool			bLoad;
	private int				iRankMode;
	private bool            bBefTop;
	/// <summary>
	/// Starts at -1, which no Open method assigns, so the first ReInitRank call never takes the
	/// early return.
	/// </summary>
	private int				iBefMode = -1;

	//*** const값
	public readonly int			iEp2=1, iEp3=2, iEp4=3, iEp5=4, iEp6=5;



	public RankingMgr()
	{
	}

	void Awake()
	{
		this.bLoading = true;
	}

	/// <summary>
	/// All three data sets are built before bLoad is set, so ReInitRank only fills the grid with
	/// data once they exist; bLoading stays true from Awake until this method ends.
	/// </summary>
	void Start()
	{
		this.CreatePvpDatas();
		this.CreateDailyDatas();
		this.CreateClearDatas();
	
		bLoad = true;

		this.Localization();
	
		this.bLoading = false;
	}

	#region Data Setting
	public void Localization()
	{
	}
	#endregion

	#region Ranking Mgr.
	// PVP 랭킹
	public void OpenPvpRanking()
	{
		iRankMode = 0;
		lblRankTitle.text = "PVP";
		gameUIMgr.OpenPopupRanking();

		this.TabTop50();
	}

	// Daily 랭킹
	public void OpenDailyRanking()
	{
		iRankMode = 1;
		lblRankTitle.text = "Daily Clear";
		gameUIMgr.OpenPopupRanking();

		this.TabTop50();
	}

	// Stage 랭킹
	public void OpenStageRanking(int iepisode)
	{
		iRankMode = 2;
		lblRankTitle.text = "Stage Clear";
		gameUIMgr.OpenPopupRanking();

		this.TabTop50();
	}

	// PVE 랭킹
	public void OpenPveRanking()
	{
		iRankMode = 3;
		lblRankTitle.text = "PVE";
		gameUIMgr.OpenPopupRanking();

		this.TabTop50();
	}

	/// <summary>
	/// The grid's InitData(null) runs only on the first call, guarded by bInit. The active tab's
	/// real button is hidden and its fake one shown.
	/// </summary>
	public void TabTop50()
	{
		//*** 처음 일때 자원을 해제해준다.
		if (!bInit)
		{
			bInit = true;

			rgridRank.InitData(null);
		}


		goBtnTop.SetActive(false);
		goBtnMy.SetActive(true);

		goBtnTopFake.SetActive(true);
		goBtnMyFake.SetActive(false);

		ReInitRank(true);


		//*** 스크롤 허용
		if (iRankMode != 3)
		{
			// In mode 3 the scroll view's enabled state is left as it was, for example disabled by
			// a previous TabMyRanking.
			svRank.enabled = true;
		}
	}

	public void TabMyRanking()
	{
		goBtnTop.SetActive(true);
		goBtnMy.SetActive(false);

		goBtnTopFake.SetActive(false);
		goBtnMyFake.SetActive(true);

		ReInitRank(false);


		//*** 스크롤 비허용
		svRank.enabled = false;
	}

	/// <summary>
	/// Switching tabs or modes rebuilds the grid, while reopening the same ranking on the same tab
	/// leaves it untouched.
	/// </summary>
	private void ReInitRank(bool btop)
	{
		if (iRankMode == iBefMode && btop == bBefTop)
		{
			return;
		}

		// This return skips recording the mode and tab, so a later call tries the fill again.
		if (!bLoad)
		{
			rgridRank.ClearItem(true);
			return;
		}


		rgridRank.ClearItem(false);
		switch (iRankMode)
		{
			case 0:
						if (btop)
						{
							rgridRank.AddItem(pvpDatasTop, true); 
						}
						else
						{
							rgridRank.AddItem(pvpDatasMy, true); 
						}
						break;
			case 1:
						if (btop)
						{
							rgridRank.AddItem(dailyDatasTop, true);
						}
						else
						{
							rgridRank.AddItem(dailyDatasMy, true);
						}
						break;
			case 2:
						if (btop)
						{
							rgridRank.AddItem(clearDatasTop, true);
						}
						else
						{
							rgridRank.AddItem(clearDatasMy, true);
						}
						break;
		
			// Mode 3 has no data set, so the grid is cleared and only refreshed.
			default:	rgridRank.UpdateAllCellData();
						break;
		}
	
		iBefMode = iRankMode;
		bBefTop = btop;
	}
	#endregion

	#region Create Datas
	private void CreatePvpDatas()
	{
		//*** 상위 50명 생성
		this.pvpDatasTop = new SelroLin.sRankData[I_TOP_RANK];
		for (int i=0; i < I_TOP_RANK; i++)
		{
			// Rank equals the index (0 to 49), while the score is random in 0 to int.MaxValue-1,
			// so scores are not ordered by rank.
			pvpDatasTop[i] = new SelroLin.sRankData(i, i, 0, "Player" + UnityEngine.Random.Range(0, 99999), UnityEngine.Random.Range(0, int.MaxValue), false);
		}
	
		//*** 나 위로5+나+하위6  위치 지정 생성
		int irank = UnityEngine.Random.Range(0, 999);
		// Marks the seventh entry (index 6) as the player's own. For example, with a start rank of
		// 100 the window covers ranks 100 to 111 and flags 106.
		int imy = irank + 6;
		this.pvpDatasMy = new SelroLin.sRankData[I_MY_RANK];
		for (int i=0; i < I_MY_RANK; i++)
		{
			pvpDatasMy[i] = new SelroLin.sRankData(irank, irank, 0, "Player" + UnityEngine.Random.Range(0, 99999), 
														UnityEngine.Random.Range(0, int.MaxValue), (imy == irank));
			irank++;
		}
	}

	/// <summary>
	/// Builds the daily data the same way as CreatePvpDatas, with its own random names, scores and
	/// starting rank.
	/// </summary>
	private void CreateDailyDatas()
	{
		//*** 상위 50명 생성
		this.dailyDatasTop = new SelroLin.sRankData[I_TOP_RANK];
		for (int i=0; i < I_TOP_RANK; i++)
		{
			dailyDatasTop[i] = new SelroLin.sRankData(i, i, 0, "Player" + UnityEngine.Random.Range(0, 99999), UnityEngine.Random.Range(0, int.MaxValue), false);
		}
	
		//*** 나 위로5+나+하위6  위치 지정 생성
		int irank = UnityEngine.Random.Range(0, 999);
		int imy = irank + 6;
		this.dailyDatasMy = new SelroLin.sRankData[I_MY_RANK];
		for (int i=0; i < I_MY_RANK; i++)
		{
			dailyDatasMy[i] = new SelroLin.sRankData(irank, irank, 0, "Player" + UnityEngine.Random.Range(0, 99999), 
														UnityEngine.Random.Range(0, int.MaxValue), (imy == irank));
			irank++;
		}
	}

	/// <summary>
	/// Builds the stage clear data the same way, using a separately drawn starting rank.
	/// </summary>
	private void CreateClearDatas()
	{
		//*** 상위 50명 생성
		this.clearDatasTop = new SelroLin.sRankData[I_TOP_RANK];
		for (int i=0; i < I_TOP_RANK; i++)
		{
			clearDatasTop[i] = new SelroLin.sRankData(i, i, 0, "Player" + UnityEngine.Random.Range(0, 99999), UnityEngine.Random.Range(0, int.MaxValue), false);
		}
	
		//*** 나 위로5+나+하위6  위치 지정 생성
		int irank = UnityEngine.Random.Range(0, 999);
		int imy = irank + 6;
		this.clearDatasMy = new SelroLin.sRankData[I_MY_RANK];
		for (int i=0; i < I_MY_RANK; i++)
		{
			clearDatasMy[i] = new SelroLin.sRankData(irank, irank, 0, "Player" + UnityEngine.Random.Range(0, 99999), 
														UnityEngine.Random.Range(0, int.MaxValue), (imy == irank));
			irank++;
		}
	}
	#endregion
}
