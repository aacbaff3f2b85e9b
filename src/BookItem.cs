using UnityEngine;

/// <summary>
/// One collection book slot; the press sends the slot index to BookMgr.
/// </summary>
public class BookItem : MonoBehaviour {

    protected int iIndex;
    protected BookMgr bookMgr;

    /*	UI Contents	*/
    [SerializeField]
    protected UISprite sprCharIcon;
    [SerializeField]
    protected UISprite sprCharBg;
    [SerializeField]
    protected GameObject goBorder;
    [SerializeField]
    protected GameObject goCover;
    [SerializeField]
    protected UIButtonIV btnBook;



    /// <summary>
    /// 도감 매니저 셋팅
    /// </summary>
    /// <param name="mgr"></param>
    public void SetBookMgr(BookMgr mgr)
    {
        bookMgr = mgr;
    }

    public void SetIndex(int idx)
    {
        iIndex = idx;
    }

    /// <summary>
    /// Set Sound
    /// </summary>
    /// <param name="ascommon">Button Sound</param>
    public void SetSound(AudioSource ascommon)
    {
        btnBook.asBtnPressed = ascommon;
    }

    public void SetInfo(int istar)
    {
        // istar indexes the background array, so it must lie within its bounds.
        sprCharBg.spriteName = Global.arStr_IconBg[istar];
    }

    /// <summary>
    /// 도감 정보 
    /// </summary>
	/// <param name="atlasicon">atlas 이미지.</param>
	/// <param name="charicon">char icon.</param>
	public void SetInfo(UIAtlas atlasicon, string charicon)
    {
		sprCharIcon.atlas = atlasicon;
        sprCharIcon.spriteName = charicon;
    }

    /// <summary>
    /// 도감 정보 
    /// </summary>
    /// <param name="charicon">char icon.</param>
    public void SetInfo( string charicon)
    {
        sprCharIcon.spriteName = charicon;
    }

    /// <summary>
    /// 도감 상태 표시
    /// </summary>
    /// <param name="bhave"></param>
    /// <param name="bprom"></param>
    public void SetState(bool bhave, bool bprom)
    {
        // The border needs the entry both owned and promoted; the cover hides anything not owned.
        goBorder.SetActive(bhave && bprom);
        goCover.SetActive(!bhave);
    }

    /// <summary>
    /// Item 버튼 params 1 번쨰 타입
    /// </summary>
    public void BtnBookPressed()
    {
        // Needs SetBookMgr and SetIndex called first.
        bookMgr.BtnBookPressed(iIndex);
    }
}
