using UnityEngine;
using ScottGarland;

/// <summary>
/// One achievement row: shows icon, text, progress and reward count, and forwards its claim press
/// to AchieveMgr by index.
/// </summary>
public class AchieveItem : MonoBehaviour {

    [HideInInspector]
    public int index;

    /*	UI Contents	*/
    [SerializeField]
    protected UISprite sprIcon;
    [SerializeField]
    protected UILabel lblName;
    [SerializeField]
    protected UILabel lblDesc;
    [SerializeField]
    protected UILabel lblCurCond;
    [SerializeField]
    protected UILabel lblRewBtn;
    [SerializeField]
    protected UILabel lblCompMax;
    [SerializeField]
    protected UILabel lblRewCnt;
    [SerializeField]
    protected UITable tblRewCnt;
    [SerializeField]
    protected UIProgressBar prgCond;
    [SerializeField]
    protected UIButtonIV btnReward;

    [SerializeField]
    protected GameObject goSprMax;
    [SerializeField]
    protected TweenAlpha getEfc;

    [HideInInspector]
    public AchieveMgr cmpAchieveMgr;

    public void SetSound(AudioSource asGetDia)
    {
        btnReward.asBtnPressed = asGetDia;
    }

    public void Localization()
    {
        lblRewBtn.text = LocalizationText.GetText("all_get");
        lblCompMax.text = "MAX";
    }

    /// <summary>
    /// Icon Sprite 설정.
    /// </summary>
    /// <param name="strpath">Char Path.</param>
    public void SetIcon(string strpath)
    {
        sprIcon.spriteName = strpath;
    }

    /// <summary>
    /// Name 설정.
    /// </summary>
    /// <param name="strname">Name</param>
    public void SetName(string strname)
    {
        lblName.text = strname;
    }

    /// <summary>
    /// Desc 설정.
    /// </summary>
    /// <param name="strdesc"></param>
    public void SetDesc(string strdesc)
    {
        lblDesc.text = strdesc;
    }

    /// <summary>
    /// reward 설정.
    /// </summary>
    /// <param name="ulrew"></param>
    public void SetRew(long ulrew)
    {
        lblRewCnt.text = string.Format("{0:#,0}", ulrew);
        // The table is re-laid out because the count label's width changes with the number of
        // digits.
        tblRewCnt.repositionNow = true;
    }

    /// <summary>
    /// 버튼 Buyable 설정.
    /// </summary>
    /// <param name="ihave"></param>
    public void SetBtnAvailable(int ihave)
    {
        // State 2 hides the claim button and shows the MAX mark; 1 enables the button; any other
        // value shows it disabled.
        btnReward.gameObject.SetActive(ihave != 2);
        btnReward.IsEnabled = (ihave == 1);
        goSprMax.SetActive(ihave == 2);
    }

    //	cur cond 값 가져오기
    public string GetCondCount()
    {
        // Returns the displayed "cur / target" text, not the raw values.
        return lblCurCond.text;
    }

    /// <summary>
    /// Progress 설정.
    /// </summary>
    /// <param name="curcond">Curcond.</param>
    /// <param name="targetcond">Targetcond.</param>
    /// <param name="condtype">Condtype.</param>
    public void SetProgress(BigInteger curcond, BigInteger targetcond, int condtype)
    {
        //	cond 값이 넘어간 것 처럼 보이면 도전과제를 수행해도 100%가 안넘길현상이 나와 바로 100%로 변환
        if (curcond >= targetcond)
        {
            curcond = targetcond;
            prgCond.value = 1f;
        }
        else
        {
			// Only reached when curcond < targetcond, so the ratio stays below 1; a zero target
			// always takes the clamped branch.
			float fvalue = BigInteger.DivideToFloat(curcond, targetcond);
            prgCond.value = fvalue;
        }

        // Type 2 shows both numbers through ToStringFormat; every other type prints the full
        // digits.
        if (condtype == 2)
            lblCurCond.text = string.Format("{0:#,0} / {1:#,0}", curcond.ToStringFormat(), targetcond.ToStringFormat());
        else
            lblCurCond.text = string.Format("{0:#,0} / {1:#,0}", curcond.ToString(), targetcond.ToString());
    }

    /// <summary>
    /// Show 획득 이펙트
    /// </summary>
    public void ShowRewEfc()
    {
        getEfc.gameObject.SetActive(true);
        // Rewinding before PlayForward lets the fade replay from the start on every claim.
        getEfc.ResetToBeginning();
        getEfc.PlayForward();
    }

    /// <summary>
    /// End 획득 이펙트.
    /// </summary>
    public void EndRewEfc()
    {
        getEfc.gameObject.SetActive(false);
    }

    /// <summary>
    /// 내가 갖고 있는 Item 보상 받기 버튼 이벤트
    /// </summary>
    public void BtnGetRewPressed()
    {
        // cmpAchieveMgr must be assigned before the button can be pressed.
        cmpAchieveMgr.BtnGetRewPressed(index);
    }
}
