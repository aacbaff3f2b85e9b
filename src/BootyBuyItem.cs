using UnityEngine;

/// <summary>
/// A treasure row that is not yet owned, with buy and info buttons wired to BootyMgr.
/// </summary>
public class BootyBuyItem : MonoBehaviour {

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
    protected GameObject[] arGoStar;
    [SerializeField]
    protected UILabel lblEfc;
    [SerializeField]
    protected UILabel lblPriceArtf;
    [SerializeField]
    protected UIButtonIV btnBuyArtf;
    [SerializeField]
    protected UIButtonIV btnInfo;
    [SerializeField]
    protected UILabel lblBuy;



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
        lblBuy.text = LocalizationText.GetText("all_buy");
    }

    /// <summary>
    /// Set Sound
    /// </summary>
    /// <param name="asbuy">Buy Sound</param>
    /// <param name="ascommon">Button Sound</param>
    public void SetSound(AudioSource asbuy, AudioSource ascommon)
    {
        btnBuyArtf.asBtnPressed = asbuy;
        btnInfo.asBtnPressed = ascommon;
    }

    /// <summary>
    /// 보물상자 정보
    /// </summary>
    /// <param name="charname">Booty Name</param>
    /// <param name="istar"> Star 갯수 </param>
    public void SetInfo(string charname, int istar)
    {
        lblName.text = charname;
        // Shows the first istar stars; counts above the array length just show all of them.
        for (int ii = 0; ii < arGoStar.Length; ii++)
        {
            arGoStar[ii].SetActive(ii < istar);
        }
        // istar also indexes the background array, so it must stay within its bounds even when
        // stars are capped.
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
        // The info button uses the icon for every state, so it looks the same when pressed,
        // hovered or disabled.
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
    /// 보물상자 아티펙트 가격
    /// </summary>
    /// <param name="price"></param>
    public void SetPrice(string price)
    {
        lblPriceArtf.text = price;
    }

    /// <summary>
    /// Item 버튼 params 1 번쨰 타입
    /// </summary>
    public void BtnBuyPressed()
    {
        // Both buttons pass only the row index; BootyMgr resolves which treasure it means.
        bootyMgr.BuyNewBooty(iIndex);
    }

    public void BtnShowInfoPressed()
    {
        bootyMgr.ShowBootyInfoLv1(iIndex);
    }
}
