/*
 * Shows one day's reward entry: a day label, a reward icon with text and count, and a "done"
 * marker. SetDay stores the day number so that ChangeLanguage can rebuild the label later from the
 * localized format. SetReward picks the icon, its pixel size and the texts from the reward type.
 * SetGetDone sets the marker directly, while ShowGetDoneEfc turns it on and replays its scale
 * tween.
 */
using UnityEngine;

public class AttendItem : MonoBehaviour {

    /// <summary>
    /// Kept only so ChangeLanguage can reformat the label; it stays 0 until SetDay is called.
    /// </summary>
    int iDay;

    /*	UI Contents	*/
    [SerializeField]
    protected UILabel lblDay;
    [SerializeField]
    protected UISprite sprRewardIcon;
    [SerializeField]
    protected UISprite sprEBoxIcon;
    [SerializeField]
    protected UILabel lblReward;
    [SerializeField]
    protected UILabel lblRewardCnt;
    [SerializeField]
    protected GameObject goDone;
    [SerializeField]
    protected TweenScale twsDone;


	/// <summary>
	/// 언어변경.
	/// <para><b>언어변경</b></para>
	/// <para>언어 변경</para>
	/// </summary>
	public void ChangeLanguage()
	{
		// Uses the stored day, so if SetDay has not run yet the label is built with 0.
		lblDay.text = string.Format(LocalizationText.GetText("all_day"), iDay);
	}

    /// <summary>
    /// 요일 설정.
    /// </summary>
    /// <param name="iday">Iday.</param>
    public void SetDay(int iday)
    {
        iDay = iday;
        lblDay.text = string.Format(LocalizationText.GetText("all_day"), iDay);
    }

    /// <summary>
    /// 보상 설정.
    /// </summary>
    /// <param name="irewtype">Irewtype.</param>
    /// <param name="isubtype">Isubtype.</param>
    /// <param name="irewcnt">Irewcnt.</param>
    public void SetReward(int irewtype, int isubtype, int irewcnt)
    {
        // A type not listed here matches no case, so the icon, size, texts and box icon keep
        // whatever an earlier call set.
        switch (irewtype)
        {
            case 1:
                sprRewardIcon.spriteName = "img_daydia";
                sprRewardIcon.width = 66;
                sprRewardIcon.height = 56;
                // Only type 9 shows the second icon, so every other case hides it in case the row
                // showed a type-9 reward before.
                sprEBoxIcon.gameObject.SetActive(false);
                lblReward.text = string.Format(LocalizationText.GetText("shop_desc_dia"), irewcnt);
                // For types 1 and 5 the amount goes into the reward text through the format
                // string, so the separate count label is cleared.
                lblRewardCnt.text = string.Empty;
                break;
            case 5:
                sprRewardIcon.spriteName = "img_daygrade";
                sprRewardIcon.width = 48;
                sprRewardIcon.height = 54;
                sprEBoxIcon.gameObject.SetActive(false);
                lblReward.text = string.Format(LocalizationText.GetText("shop_desc_prom"), irewcnt);
                lblRewardCnt.text = string.Empty;
                break;
            case 9:
                sprEBoxIcon.gameObject.SetActive(true);
                // The subtype indexes both Global arrays directly, so it must be inside their
                // bounds.
                sprRewardIcon.spriteName = Global.arStrEBoxImg[isubtype];
                sprEBoxIcon.spriteName = Global.arStrEBoxIcon[isubtype];
                lblReward.text = LocalizationText.GetText("shop020");
                lblRewardCnt.text = string.Format("x{0}", irewcnt);
                // Subtypes 4 to 8 get a 62x62 icon, while 1 to 3 and any other subtype get 64x56;
                // for example, subtype 5 gives 62x62.
                switch (isubtype)
                {
                    case 1:
                    case 2:
                    case 3:
                        sprRewardIcon.width = 64;
                        sprRewardIcon.height = 56;
                        break;
                    case 4:
                    case 5:
                    case 6:
                    case 7:
                    case 8:
                        sprRewardIcon.width = 62;
                        sprRewardIcon.height = 62;
                        break;
                    default:
                        sprRewardIcon.width = 64;
                        sprRewardIcon.height = 56;
                        break;
                }
                break;
            case 14:
                sprRewardIcon.spriteName = "img_daycharn";
                sprRewardIcon.width = 74;
                sprRewardIcon.height = 52;
                sprEBoxIcon.gameObject.SetActive(false);
                lblReward.text = LocalizationText.GetText("goods_nsummon");
                lblRewardCnt.text = string.Format("x{0}", irewcnt);
                break;
            case 15:
                sprRewardIcon.spriteName = "img_daychars";
                sprRewardIcon.width = 74;
                sprRewardIcon.height = 52;
                sprEBoxIcon.gameObject.SetActive(false);
                lblReward.text = LocalizationText.GetText("goods_ssummon");
                lblRewardCnt.text = string.Format("x{0}", irewcnt);
                break;
            case 16:
                sprRewardIcon.spriteName = "img_daycharc";
                sprRewardIcon.width = 74;
                sprRewardIcon.height = 52;
                sprEBoxIcon.gameObject.SetActive(false);
                // Here the subtype fills the text's format argument instead of choosing an icon.
                lblReward.text = string.Format(LocalizationText.GetText("goods_csummon"), isubtype);
                lblRewardCnt.text = string.Format("x{0}", irewcnt);
                break;
        }
    }

    /// <summary>
    /// get done 세팅
    /// </summary>
    /// <param name="bgetdone"></param>
    public void SetGetDone(bool bgetdone)
    {
        goDone.SetActive(bgetdone);
    }

    /// <summary>
    /// Show get done 이펙트.
    /// </summary>
    public void ShowGetDoneEfc()
    {
        // The marker is turned on first so the tween is visible, and the reset makes a repeat call
        // play from its start.
        goDone.SetActive(true);
        twsDone.ResetToBeginning();
        twsDone.PlayForward();
    }
}
