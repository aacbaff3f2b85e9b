using UnityEngine;
using ScottGarland;

/// <summary>
/// An ability upgrade row for a character, paid with either diamonds or a second currency,
/// forwarding presses to CharMgr.
/// </summary>
public class CharAbilItem : MonoBehaviour {

    //	Character Index
    //	0 ~ 5 : Attack1
    //	6 ~ 11 : Attack2

    [SerializeField]
    protected int iIndex;
    [SerializeField]
    protected CharMgr charMgr;

    /*	UI Contents	*/
    [SerializeField]
    protected UISprite sprIcon;
    [SerializeField]
    protected UILabel lblName;
    [SerializeField]
    protected UILabel lblLevel;
    [SerializeField]
    protected UITable tblInfo;
    [SerializeField]
    protected UILabel lblCon;
    [SerializeField]
    protected UILabel lblPriceDia;
    [SerializeField]
    protected UITable tblPriceDia;
    [SerializeField]
    protected UIButtonIV btnBuyDia;
    [SerializeField]
    protected UILabel lblPriceRein;
    [SerializeField]
    protected UITable tblPriceRein;
    [SerializeField]
    protected UIButtonIV btnBuyRein;
    [SerializeField]
    protected GameObject goSprBuyComp;
    [SerializeField]
    protected UISpriteAnimation spanimLvUp;

    [SerializeField]
    protected UILabel lblReinBtn;
    [SerializeField]
    protected UILabel lblDiaBtn;


    public void OnDisable()
    {
        // Null-checked because this can run on disable before the animation is assigned.
        if(spanimLvUp != null)
            spanimLvUp.gameObject.SetActive(false);
    }

    /// <summary>
    /// Index 설정.
    /// </summary>
    public void SetIndex(int idx)
    {
        iIndex = idx;
    }

    /// <summary>
    /// 캐릭터 매니저 셋팅
    /// </summary>
    /// <param name="mgr"></param>
    public void SetCharMgr(CharMgr mgr)
    {
        charMgr = mgr;
    }

    /// <summary>
    ///  다국어 지원
    /// </summary>   
    public void Localization()
    {
        lblReinBtn.text = LocalizationText.GetText("all_lvup");
        lblDiaBtn.text = LocalizationText.GetText("all_lvup");
    }

    /// <summary>
    /// Set Sound
    /// </summary>
    /// <param name="asbuy">Buy Sound</param>
    public void SetSound(AudioSource asbuy)
    {
        btnBuyDia.asBtnPressed = asbuy;
        btnBuyRein.asBtnPressed = asbuy;
    }

    /// <summary>
    /// 캐릭터 이름
    /// </summary>
    /// <param name="strname"></param>
    public void SetInfo(string strname)
    {
        lblName.text = strname;
    }

    /// <summary>
    /// 단계 및 설명
    /// </summary>
    /// <param name="ilevel">레벨</param>
    /// <param name="strcon">설명</param>
    public void SetLevelDesc(int ilevel, string strcon)
    {
        lblLevel.text = string.Format("Lv.{0:#,0}", ilevel);
        // The table is re-laid out after the level text changes width.
        tblInfo.repositionNow = true;
        lblCon.text = strcon;
    }

    /// <summary>
    /// 구매 할수 있는 상태 체크
    /// </summary>
    /// <param name="ibuytype"> 1: 다이아, 3: 내열도 </param>
    /// <param name="bable"> buyable </param>
    /// <param name="bcomp"> 이미 구매한 상태 </param>
    public void SetBuyable(int ibuytype, bool bable, bool bcomp)
    {
        // Only the button for the current cost type is shown; any other type shows only the bought
        // mark.
        switch (ibuytype)
        {
            case 1:
                btnBuyRein.gameObject.SetActive(false);
                btnBuyDia.gameObject.SetActive(!bcomp);
                goSprBuyComp.SetActive(bcomp);

                // Enabled state is set apart from visibility so a hidden, already-bought button
                // does not decide whether the row can be bought.
                btnBuyDia.IsEnabled = bable; // 이미 샀을경우에도 IsEnabled이 Disable되므로 따로 분리해줌
                break;
            case 3:
                btnBuyDia.gameObject.SetActive(false);
                btnBuyRein.gameObject.SetActive(!bcomp);
                goSprBuyComp.SetActive(bcomp);

                btnBuyRein.IsEnabled = bable;
                break;
            default:
                btnBuyDia.gameObject.SetActive(false);
                btnBuyRein.gameObject.SetActive(false);
                goSprBuyComp.SetActive(true);
                break;
        }
    }

    /// <summary>
    /// 구매 비용
    /// </summary>
    /// <param name="ibuytype">1: 다이아, 3: 내열도</param>
    /// <param name="biprice">가격</param>
    public void SetPrice(int ibuytype, BigInteger biprice)
    {
        // Diamond prices use comma format and the other currency uses ToStringFormat; other types
        // leave both labels as they were.
        switch (ibuytype)
        {
            case 1:
                lblPriceDia.text = biprice.ToStringFormatComma();
                tblPriceDia.repositionNow = true;
                break;
            case 3:
                lblPriceRein.text = biprice.ToStringFormat();
                tblPriceRein.repositionNow = true;
                break;
        }
    }

    /// <summary>
    /// Show 레벨업 이펙트.
    /// </summary>
    public void ShowLvUpEfc()
    {
        // Pending hides are cancelled so repeated upgrades restart the 0.4 second effect cleanly.
        CancelInvoke("EndLvUpEfc");
        spanimLvUp.gameObject.SetActive(true);
        spanimLvUp.ResetToBeginning();
        spanimLvUp.Play();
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
    /// Buy 버튼 이벤트.
    /// </summary>
    public void BtnBuyPressed()
    {
        // Both price buttons send the same index; CharMgr decides which cost applies.
        charMgr.BtnAbilUpPressed(iIndex);
    }
}
