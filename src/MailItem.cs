/*
 * Fills one mail row in a list with its title, expiry time in local time, item count text, button
 * label and an icon picked from the item type, subtype and count. SetIndex and SetMailMgr must be
 * called before GetMailItem, since the claim button only forwards the stored index to the stored
 * manager. SetMailNo hides the row, and SetMailInfo shows it again.
 */
using UnityEngine;
using System;

public class MailItem : MonoBehaviour
{
	// Index
	int index;
	
	[SerializeField]	protected UISprite sprIcon;
	[SerializeField]	protected UILabel lblTitle;
	[SerializeField]	protected UILabel lblItem;
	[SerializeField]	protected UILabel lblDate;						
	[SerializeField]	protected UILabel lblGetMailBtn;

	// Button
	[SerializeField]	protected UIButtonIV btnGetMail;

	// MailMgr
	MailMgr mailMgr;


	// Localization
	public void Localization(int itemtype)
	{
		// An item type of -1 gets the "all_ok" label and every other type gets "all_recv". This is
		// the same rule SetMailInfo uses, so the button text can be refreshed on its own.
		if( itemtype == -1 )
		{
			lblGetMailBtn.text = LocalizationText.GetText( "all_ok" );
		}
		else
		{
			lblGetMailBtn.text = LocalizationText.GetText( "all_recv" );
		}
	}


	// Item Index
	public void SetIndex(int idx)
	{
		index = idx;
	}
	
	// MailMgr
	public void SetMailMgr( MailMgr mgr )
	{
		mailMgr = mgr;
	}
	

	// Sound
	public void SetSound( AudioSource asget )					{	btnGetMail.asBtnPressed = asget;	}


	
	public void SetMailNo()
	{
		gameObject.SetActive( false );
	}


	
	// Atlas
	public void SetAtlas( UIAtlas atlas )						{	sprIcon.atlas = atlas;	}
	
	public void SetMailInfo( string strtitle, DateTime expire, int itemtype, int isubtype, int icount )
	{
		gameObject.SetActive( true );
		
		lblTitle.text = strtitle;

		// The expiry is converted to the device's local time and shown on a 24-hour clock, with no
		// seconds.
		lblDate.text = expire.ToLocalTime().ToString( "yyyy-MM-dd HH:mm" );

		lblItem.text = Singleton<StringMgr>.Instance.GetItemCountText( itemtype, isubtype, icount );

		if( itemtype == -1 )
		{
			lblGetMailBtn.text = LocalizationText.GetText( "all_ok" );
		}
		else
		{
			lblGetMailBtn.text = LocalizationText.GetText( "all_recv" );
		}
		
		switch( itemtype )
		{
			case -1:	sprIcon.spriteName	= "trans";	break;
			case 1:
			{
				// Each threshold is an inclusive upper bound. A count of 30 gives "diaad", 31
				// gives "dia0", 100 still gives "dia0", and anything above 2000 gives "dia5".
				if( icount <= 30 ) 				sprIcon.spriteName		= "diaad";
				else if( icount <= 100 ) 	sprIcon.spriteName		= "dia0";
				else if( icount <= 200 ) 	sprIcon.spriteName		= "dia1";
				else if( icount <= 500 ) 	sprIcon.spriteName		= "dia2";
				else if( icount <= 1000 ) 	sprIcon.spriteName		= "dia3";
				else if( icount <= 2000 ) 	sprIcon.spriteName		= "dia4";
				else 					   	sprIcon.spriteName		= "dia5";
			}
			break;
			case 3:		sprIcon.spriteName		= "icon_pc";	break;
			case 5:		sprIcon.spriteName		= "icon_material00";	break;
			case 9:
			{
					 // Subtypes 7 and 8 share one sprite. Subtype 0, negative subtypes and
					 // subtypes above 8 all fall through to "icon_material02".
					 if( isubtype == 1 )		sprIcon.spriteName		= "icon_material03";
				else if( isubtype == 2 )		sprIcon.spriteName		= "icon_material04";
				else if( isubtype == 3 )		sprIcon.spriteName		= "icon_material05";
				else if( isubtype == 4 )		sprIcon.spriteName		= "icon_material06";
				else if( isubtype == 5 )		sprIcon.spriteName		= "icon_material07";
				else if( isubtype == 6 )		sprIcon.spriteName		= "icon_material08";
				else if( isubtype == 7 )		sprIcon.spriteName		= "icon_material09";
				else if( isubtype == 8 )		sprIcon.spriteName		= "icon_material09";
				else							sprIcon.spriteName		= "icon_material02";
			}
			break;
			case 13:	sprIcon.spriteName		= "icon_pr";	break;		// PR
			case 14:	sprIcon.spriteName		= "icon_charcoupon0";	break;
			case 15:	sprIcon.spriteName		= "icon_charcoupon1";	break;
			// Type 16 falls through to the same sprite as type 17.
			case 16:
			case 17:	sprIcon.spriteName		= "icon_charcoupon3";	break;
			
			// Any item type not listed, including unknown ones, gets a package icon chosen only by
			// whether the subtype is zero.
			default:	
				if( isubtype == 0 )	sprIcon.spriteName		= "icon_shop_package00";
				else				sprIcon.spriteName		= "icon_shop_package01";
				break;
		}
	}
	
	
	public void GetMailItem()
	{
		// MailMgr
		mailMgr.GetMailItem( index );
	}
}
