using UnityEngine;

/// <summary>
/// One daily quest row: shows icon, text, progress and reward, and forwards its claim press to
/// DailyQuestMgr by index (the same row as AchieveItem).
/// </summary>
public class DailyQuestItem : MonoBehaviour {

	[HideInInspector]
	public int index;

	/*	UI Contents	*/
	[SerializeField]	protected UISprite sprIcon;
	[SerializeField]	protected UILabel lblName;
	[SerializeField]	protected UILabel lblDesc;
	[SerializeField]	protected UILabel lblCurCond;
	[SerializeField]	protected UILabel lblRewBtn;
	[SerializeField]	protected UILabel lblCompMax;
	[SerializeField]	protected UILabel lblRewCnt;
	[SerializeField]	protected UITable tblRewCnt;
	[SerializeField]	protected UIProgressBar prgCond;
	[SerializeField]	protected UIButtonIV btnReward;

	[SerializeField]	protected GameObject goSprMax;
	[SerializeField]	protected TweenAlpha getEfc;

	[HideInInspector]
	public DailyQuestMgr cmpDailyQuestMgr;

	public void SetSound(AudioSource asGetDia)
	{
		btnReward.asBtnPressed = asGetDia;
	}

	public void Localization()
	{
		lblRewBtn.text = LocalizationText.GetText("all_get");
		lblCompMax.text = "MAX";
	}

	public void SetIcon(string strpath)
	{
		sprIcon.spriteName = strpath;
	}

	public void SetName(string strname)
	{
		lblName.text = strname;
	}

	public void SetDesc(string strdesc)
	{
		lblDesc.text = strdesc;
	}

	/// <summary>
	/// reward 설정: goods name and count, e.g. dia x 30.
	/// </summary>
	public void SetRew(int irewtype, int isubtype, int irewcnt)
	{
		lblRewCnt.text = Singleton<StringMgr>.Instance.GetItemCountText(irewtype, isubtype, irewcnt);
		tblRewCnt.repositionNow = true;
	}

	/// <summary>
	/// 2 hides the claim button and shows the MAX mark; 1 enables the button; any other value shows
	/// it disabled.
	/// </summary>
	public void SetBtnAvailable(int ihave)
	{
		btnReward.gameObject.SetActive(ihave != 2);
		btnReward.IsEnabled = (ihave == 1);
		goSprMax.SetActive(ihave == 2);
	}

	public void SetProgress(int icurcond, int itargetcond)
	{
		if (icurcond >= itargetcond)
		{
			icurcond = itargetcond;
			prgCond.value = 1f;
		}
		else
		{
			prgCond.value = (float)icurcond / itargetcond;
		}
		lblCurCond.text = string.Format("{0:#,0} / {1:#,0}", icurcond, itargetcond);
	}

	public void ShowRewEfc()
	{
		getEfc.gameObject.SetActive(true);
		getEfc.ResetToBeginning();
		getEfc.PlayForward();
	}

	public void EndRewEfc()
	{
		getEfc.gameObject.SetActive(false);
	}

	public void BtnGetRewPressed()
	{
		cmpDailyQuestMgr.BtnGetRewPressed(index);
	}
}
