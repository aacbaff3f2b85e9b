using UnityEngine;

/// <summary>
/// An owned treasure row with level, effect, level-up price and a level-up animation.
/// </summary>
public class BootyItem : MonoBehaviour {

    protected int iIndex;
    protected BootyMgr bootyMgr;

    /*	UI Contents	*/
    [SerializeField]
    protected UISprite sprBootyIcon;
    [SerializeField]
    protected UISprite sprBootyBg;
    [SerializeField]
    protected UILabel lblName;
    [SerializeField]
    protected UILabel lblLevel;
    [SerializeField]
    protected GameObject[] arGoStar;
    [SerializeField]
    protected UILabel lblEfc;
    [SerializeField]
    protected UILabel lblLvUpPrice;
    [SerializeField]
    protected UIButtonIV btnInfo;
    [SerializeField]
    protected UIButtonIV btnLvUp;
    [SerializeField]
    protected GameObject goMaxLevel;
    [SerializeField]
    protected UISpriteAnimation spanimLvUp;
    [SerializeField]
    protected UILabel lblLvUp;



    /// <summary>
    /// Hiding the animation on disable stops a half-played effect from showing when the row comes
    /// back.
    /// </summary>
    public void OnDisable()
    {
        spanimLvUp.gameObject.SetActive(false);
    }

    public void SetIndex(int idx)
    {
        iIndex = idx;
    }

    /// <summary>
    /// 보물상자 매니저 셋팅
    /// </summary>
    /// <param name="mgr"></param>
    public void SetBootyMgr(BootyMgr mgr)
    {
        bootyMgr = mgr;
    }

    /// <summary>
    ///  다국어 지원
    /// </summary>   
    public void Localization()
    {
        lblLvUp.text = LocalizationText.GetText("all_lvup");
    }

    /// <summary>
    /// Set Sound
    /// </summary>
    /// <param name="ascommon">Button Sound</param>
    /// <param name="aslvup">Level Up Sound</param>
    public void SetSound(AudioSource ascommon, AudioSource aslvup)
    {
        btnInfo.asBtnPressed = ascommon;
        btnLvUp.asBtnPressed = aslvup;
    }

    /// <summary>
    /// 보물상자 정보
    /// </summary>
    /// <param name="bootyname">Booty Name</param>
    /// <param name="istar"> Star 갯수 </param>
    public void SetInfo(string bootyname, int istar)
    {
        lblName.text = bootyname;

        //	Star 표시
        for (int ii = 0; ii < arGoStar.Length; ii++)
        {
            arGoStar[ii].SetActive(ii < istar);
        }
        //	외곽선 표시
        sprBootyBg.spriteName = Global.arStr_IconBg[istar];
    }

    /// <summary>
    /// 보물상자 정보
    /// </summary>
	/// <param name="atlas">atlas 이미지.</param>
	/// <param name="bootyicon">Booty icon.</param>
	public void SetInfo(UIAtlas atlas, string bootyicon)
    {
        sprBootyIcon.atlas = atlas;
        sprBootyIcon.spriteName = bootyicon;
        btnInfo.normalSprite = bootyicon;
        btnInfo.strPressed = bootyicon;
        btnInfo.strHover = bootyicon;
        btnInfo.strDisabled = bootyicon;
    }

    /// <summary>
    /// 보물상자 정보
    /// </summary>
    /// <param name="bootyicon">Booty icon.</param>
    public void SetInfo(string bootyicon)
    {
        sprBootyIcon.spriteName = bootyicon;
        btnInfo.normalSprite = bootyicon;
        btnInfo.strPressed = bootyicon;
        btnInfo.strHover = bootyicon;
        btnInfo.strDisabled = bootyicon;
    }

    /// <summary>
    /// 보물상자 효과 표시
    /// </summary>
    /// <param name="strefc"></param>
    public void SetEfc(string strefc)
    {
        lblEfc.text = strefc;
    }

    /// <summary>
    /// 보물상자 레벨 설정
    /// </summary>
    /// <param name="ilevel"></param>
    public void SetLevel(int ilevel, int imaxlevel)
    {
        lblLevel.text = string.Format("Lv.{0:#,0}", ilevel);
        // At or above the max level the max mark replaces the level-up button; the button reads
        // the mark's state, so this order matters.
        goMaxLevel.SetActive(ilevel >= imaxlevel);
        btnLvUp.gameObject.SetActive(!goMaxLevel.activeSelf);
    }

    /// <summary>
    /// 보물상자 레벨업 설정
    /// </summary>
    /// <param name="price"></param>
    public void SetLvUp(string price)
    {
        lblLvUpPrice.text = price;
    }

    /// <summary>
    /// Show 레벨업 이펙트.
    /// </summary>
    public void ShowLvUpEfc()
    {
        // Cancelling the pending hide lets rapid level-ups restart the effect without an earlier
        // timer cutting it short.
        CancelInvoke("EndLvUpEfc");
        spanimLvUp.gameObject.SetActive(true);
        spanimLvUp.ResetToBeginning();
        spanimLvUp.Play();
        // The invoke name must match the EndLvUpEfc method name, or the effect stays visible.
        Invoke("EndLvUpEfc", 0.4f);
    }

    /// <summary>
    /// End 레벨업 이펙트.
    /// </summary>
    public void EndLvUpEfc()
    {
        spanimLvUp.gameObject.SetActive(false);
    }

    /// <summary>
    /// Item 버튼 params 1 번쨰 타입
    /// </summary>
    public void BtnShowInfoPressed()
    {
        bootyMgr.ShowBootyInfo(iIndex);
    }

    /// <summary>
    /// Item 버튼 params 1 번쨰 타입
    /// </summary>
    public void BtnLevelUpPressed()
    {
        bootyMgr.LvUpItem(iIndex);
    }
}
