/*
 * Shows one shop entry (icon, name, description and price) and picks which purchase button is
 * visible for the item's buy type. The caller sets it up through SetIndex, SetShopMgr, SetPrice
 * and SetBtnAvail. SetBtnAvail passes the price stored by the float SetPrice on to SetBuyTime, so
 * that overload should run before it. SetBuyTime can be called again and again with the remaining
 * cooldown: it shows a countdown and disables the visible button, then enables it again when the
 * time reaches zero. A press sends the stored shop type and index to the shop manager.
 */
using UnityEngine;

public class ShopItem : MonoBehaviour
{
	protected int index;
	protected int ishoptype;
	/// <summary>
	/// ishoptype and ishopindex are the pair passed to ShopMgr.BtnBuyShopPressed when the item is
	/// bought.
	/// </summary>
	protected int ishopindex;
	/// <summary>
	/// Only SetLeftTimeIndex and GetLeftTimeIndex touch this, so callers can tag which timer entry
	/// drives this item.
	/// </summary>
	protected int ilefttimeindex;

	// Main
	[SerializeField] UISprite		ui2dIcon; 
	[SerializeField] UILabel		lblName;
	[SerializeField] UILabel		lblDesc;
	[SerializeField] UILabel		lblBuyOne;

	[SerializeField] UILabel		lblBuyTxtAds;
	[SerializeField] UILabel		lblBuyCashTime;
	[SerializeField] UILabel		lblBuyDia;
	[SerializeField] UILabel		lblBuyDiaTime;
	[SerializeField] UILabel		lblBuyAdsTime;
	[SerializeField] UITable		tblBuyDia;

	[SerializeField] UIButtonIV		btnCash;
	[SerializeField] UIButtonIV		btnDia;
	[SerializeField] UIButtonIV		btnAds;
	[SerializeField] GameObject		goBuyMax;

	[SerializeField] TweenAlpha		buyEfc;

	// Other
	[SerializeField] UILabel		lblMaxBuy;

	// Var
	private bool bLoading = false;
	/// <summary>
	/// Set only by the float SetPrice; SetBuyTime uses it to rewrite the price label when a
	/// cooldown ends.
	/// </summary>
	private float fBuyPrice = 0f;

	// Mng - 
	private ShopMgr shopMgr;

	public void Localization()
	{
		lblBuyTxtAds.text = LocalizationText.GetText("all_ads");
		lblMaxBuy.text = LocalizationText.GetText("all_buymax");
		lblBuyOne.text = LocalizationText.GetText("all_buyonetime");
	}

	public void SetIndex(int idx, int istype, int isidx)
	{
		index				= idx;
		ishoptype			= istype;
		ishopindex			= isidx;
	}

	public void SetLeftTimeIndex(int ileftidx)
	{
		ilefttimeindex		= ileftidx;
	}
	public int GetLeftTimeIndex()
	{
		return ilefttimeindex;
	}

	public void SetShopMgr(ShopMgr mgr)
	{
		shopMgr = mgr;
	}

	public void SetSound(AudioSource asBuy, AudioSource asCommon)
	{
		btnCash.asBtnPressed = asBuy;
		btnDia.asBtnPressed = asBuy;
		btnAds.asBtnPressed = asCommon;
	}

	public void SetName(string strname)
	{
		lblName.text = strname;
	}

	public void SetDesc(string strdesc)
	{
		lblDesc.text = strdesc.Replace("\\n", "\n");;
	}

	public void SetAtlas(UIAtlas atlas)
	{
		ui2dIcon.atlas = atlas;
	}
	public void SetIcon(string strpath)
	{
		ui2dIcon.spriteName = strpath;
	}

	public void SetPrice(float buyprice)
	{
		fBuyPrice = buyprice;
		// Cash shows two decimals with thousands separators, so 1234.5 becomes "$1,234.50";
		// diamonds are rounded by adding 0.5 and truncating, so 99.6 becomes 100.
		lblBuyCashTime.text = string.Format("${0:#,0.00}", buyprice);
		lblBuyDia.text = string.Format("{0:#,0}", (int)(buyprice+0.5f));

		// The label width may change, so the table is asked to lay out its children again.
		tblBuyDia.repositionNow = true;
	}

	/// <summary>
	/// Writes the given text to both labels unchanged and leaves fBuyPrice as it was, so a later
	/// cooldown end restores the last float price.
	/// </summary>
	public void SetPrice(string price)
	{
		lblBuyCashTime.text = price;
		lblBuyDia.text = price;

		tblBuyDia.repositionNow = true;
	}

	public void SetBtnAvail(int ibuytype, int ibuymax, int ibuycnt, int irebuytime = 0, int ilefttime = 0)
	{
		// While this is true, BtnBuyShopPressed ignores presses.
		bLoading = true;

		// The "buy once" label appears only when the limit is exactly one.
		lblBuyOne.gameObject.SetActive(ibuymax == 1);
		// Type 1 shows the diamond button, 2 the ads button and 4 the cash button; any other type
		// shows only the max-bought marker. For 1 and 4, an ibuymax of 0 or less means no limit,
		// while ibuymax 3 with ibuycnt 3 hides the button and shows goBuyMax.
		switch (ibuytype)
		{
		case 1:
			btnCash.gameObject.SetActive(false);
			btnDia.gameObject.SetActive(ibuymax <= 0 || ibuycnt < ibuymax);
			btnAds.gameObject.SetActive(false);
			goBuyMax.SetActive(!btnDia.gameObject.activeSelf);
			break;
		case 2:
			btnCash.gameObject.SetActive(false);
			btnDia.gameObject.SetActive(false);
			btnAds.gameObject.SetActive(true);
			goBuyMax.SetActive(false);
			break;
		case 4:
			btnCash.gameObject.SetActive(ibuymax <= 0 || ibuycnt < ibuymax);
			btnDia.gameObject.SetActive(false);
			btnAds.gameObject.SetActive(false);
			goBuyMax.SetActive(!btnCash.gameObject.activeSelf);
			break;
		default:
			btnCash.gameObject.SetActive(false);
			btnDia.gameObject.SetActive(false);
			btnAds.gameObject.SetActive(false);
			goBuyMax.SetActive(true);
			break;
		}

		// Must come after the visibility switch, because SetBuyTime chooses its button by
		// activeSelf.
		SetBuyTime(irebuytime, ilefttime, fBuyPrice);

		bLoading = false;
	}

	public void SetBuyTime(int irebuytime, int ilefttime, float buyprice)
	{
		// Without a rebuy time the enabled state of the buttons is left as it is.
		if(irebuytime <= 0)
			return;
		// Cooldown over: the visible button is enabled again and its label restored, but only if
		// it was disabled, so repeated calls do nothing.
		if (ilefttime <= 0)
		{
			// Ads, cash and diamond are checked in that order, and only the first active button is
			// changed.
			if (btnAds.gameObject.activeSelf)
			{
				if (!btnAds.IsEnabled)
				{
					btnAds.IsEnabled = true;
					lblBuyTxtAds.text = LocalizationText.GetText("all_ads"); 
				}
			}
			else if (btnCash.gameObject.activeSelf)
			{
				if (!btnCash.IsEnabled)
				{
					btnCash.IsEnabled = true;
					lblBuyCashTime.text = string.Format("${0:#,0.00}", buyprice);
				}
			}
			else if (btnDia.gameObject.activeSelf)
			{
				if (!btnDia.IsEnabled)
				{
					btnDia.IsEnabled = true;
					tblBuyDia.gameObject.SetActive(true);
					lblBuyDiaTime.gameObject.SetActive(false);
					lblBuyDia.text = string.Format("{0:#,0}", (int)(buyprice+0.5f));
					tblBuyDia.repositionNow = true;
				}
			}
		}
		else if(ilefttime < 86400)
		{
			if (btnAds.gameObject.activeSelf)
			{
				lblBuyAdsTime.text = Singleton<StringMgr>.Instance.GetTimeString((long)ilefttime);
				if (btnAds.IsEnabled)
				{
					btnAds.IsEnabled = false;
					lblBuyTxtAds.text = LocalizationText.GetText("all_buycomp"); 
				}
			}
			else if (btnCash.gameObject.activeSelf)
			{
				lblBuyCashTime.text = Singleton<StringMgr>.Instance.GetTimeString((long)ilefttime);
				if (btnCash.IsEnabled)
				{
					btnCash.IsEnabled = false;
				}
			}
			else if (btnDia.gameObject.activeSelf)
			{
				lblBuyDiaTime.text = Singleton<StringMgr>.Instance.GetTimeString((long)ilefttime);
				if (btnDia.IsEnabled)
				{
					btnDia.IsEnabled = false;
					// The diamond price table is hidden and the time label shown in its place,
					// which the zero-time branch reverses.
					tblBuyDia.gameObject.SetActive(false);
					lblBuyDiaTime.gameObject.SetActive(true);
				}
			}
		}
		else
		{
			if(btnAds.gameObject.activeSelf)
			{
				lblBuyAdsTime.text = Singleton<StringMgr>.Instance.GetTimeString((long)ilefttime);
				if (btnAds.IsEnabled)
				{
					btnAds.IsEnabled = false;
					lblBuyTxtAds.text = LocalizationText.GetText("all_buycomp"); 
				}
			}
			else if (btnCash.gameObject.activeSelf)
			{
				lblBuyCashTime.text = Singleton<StringMgr>.Instance.GetTimeString((long)ilefttime);
				if (btnCash.IsEnabled)
				{
					btnCash.IsEnabled = false;
				}
			}
			else if (btnDia.gameObject.activeSelf)
			{
				lblBuyDiaTime.text = Singleton<StringMgr>.Instance.GetTimeString((long)ilefttime);
				if (btnDia.IsEnabled)
				{
					btnDia.IsEnabled = false;
					tblBuyDia.gameObject.SetActive(false);
					lblBuyDiaTime.gameObject.SetActive(true);
				}
			}
		}
	}

	public void ShowBuyEfc()
	{
		buyEfc.gameObject.SetActive(true);
		// Rewinding first lets each purchase replay the fade from the start; EndLevelUpEfc hides
		// the effect again.
		buyEfc.ResetToBeginning();
		buyEfc.PlayForward();
	}

	public void EndLevelUpEfc()
	{
		buyEfc.gameObject.SetActive(false);
	}

	public void BtnBuyShopPressed()
	{
		// Ignores presses that arrive while SetBtnAvail or another press is running.
		if (bLoading) return;
		bLoading = true;

		shopMgr.BtnBuyShopPressed(ishoptype, ishopindex, true);

		bLoading = false;
	}

	public void BtnHideShopPressed()
	{
		if (bLoading) return;
		bLoading = true;

		bLoading = false;
	}
}
