/*
 * Displays one character slot. SetCharOff blanks the slot. The SetInfo overloads fill in the name,
 * type icon, stars, background, reinforcement text and portrait. SetDeal sets the bar and its
 * text. The deal getters report zero for a blank slot, which they detect by the name label being
 * inactive.
 */
using UnityEngine;

public class PvpCharItem : MonoBehaviour 
{
    [SerializeField]	protected UISprite sprCharIcon;			// icon
    [SerializeField]	protected UISprite sprCharType;
    [SerializeField]	protected UISprite sprCharBg;
    [SerializeField]	protected UILabel lblName;
    [SerializeField]	protected UILabel lblReinStep;
    [SerializeField]	protected GameObject[] arGoStar;
    [SerializeField]	protected UITable tblStar;

    [SerializeField]	protected UILabel lblDeal;
    [SerializeField]	protected UIProgressBar prgDeal;

    [SerializeField]	protected GameObject goRetire;
	
	
	
	
	public void SetCharOff()
	{
		lblName.gameObject.SetActive( false );

		lblReinStep.gameObject.SetActive( false );


		// Icon
		sprCharIcon.spriteName	= null;

        sprCharType.spriteName  = null; sprCharType.gameObject.SetActive( false );

        // Background index 0 is the empty-slot look.
        sprCharBg.spriteName    = Global.arStr_IconBg[ 0 ];

        tblStar.gameObject.SetActive( false );

        lblDeal.gameObject.SetActive( false );
        prgDeal.gameObject.SetActive( false );

        goRetire.SetActive( false );


    }
	


	public void SetInfo( string charname,
                          int iwtype,
						  int ictype,
						  int iptype,
						  int istar,
						  long ireinstep )
	{
		lblName.gameObject.SetActive( true );
		lblName.text		= charname;
		
		lblReinStep.gameObject.SetActive( true );

        sprCharType.gameObject.SetActive( true );
        // iptype is used directly as an array index, so it must lie within Global.arStr_IconPType.
        sprCharType.spriteName = Global.arStr_IconPType[ iptype ];

        tblStar.gameObject.SetActive( true );
        for( int k = 0; k < arGoStar.Length; k++ )
        {
            // Star k is shown only when k is below istar. An istar of 3 shows the first three
            // stars and hides the rest.
            arGoStar[ k ].SetActive( k < istar );
        }
        // Sets repositionNow so the table lays out the visible stars again.
        tblStar.repositionNow = true;

        // The star count also picks the background, so istar must be a valid index into
        // Global.arStr_IconBg.
        sprCharBg.spriteName    = Global.arStr_IconBg[ istar ];

        lblDeal.gameObject.SetActive( true );
        prgDeal.gameObject.SetActive( true );

        // A value of 1500 shows as "+1,500". The group separator follows the current culture.
        lblReinStep.text    = string.Format( "+{0:#,0}", ireinstep );

    }


	public void SetInfo(  UIAtlas atlas, string charicon )
	{
		sprCharIcon.atlas	    = atlas;
        sprCharIcon.spriteName  = charicon;
	}
	




    public void SetInfo( string charicon )
    {
        sprCharIcon.spriteName  = charicon;
    }




    public void SetRetire( bool bretire )
    {
        goRetire.SetActive( bretire );
    }



    public void SetDeal( float fdeal, string strdeal )
    {
        prgDeal.value       = fdeal;
        lblDeal.text        = strdeal;
    }
    
    public float GetDealFloat()
    {
        // An inactive name label means SetCharOff ran last and no SetInfo with a name has run
        // since, so a blank slot reports zero whatever the bar still holds.
        if( ! lblName.gameObject.activeSelf )
        {
            return 0;
        }

        return prgDeal.value;
    }
    
    public string GetDeal()
    {
        if( ! lblName.gameObject.activeSelf )
        {
            return "0";
        }

        return lblDeal.text;
    }

}
