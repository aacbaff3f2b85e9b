/*
 * Runs the character collection popup. At Start it builds one BookItem per character record into a
 * scrolling table, named so that rarer base stars come first. Each item shows whether the
 * character is owned (level above 0) and whether it has been upgraded (current star above base
 * star). ReInitChar refreshes those flags each time the popup opens. Two tabs swap by toggling
 * paired real and fake buttons, and an item press opens that character's info before closing the
 * book.
 */
using UnityEngine;

public class BookMgr : MonoBehaviour {

	[Header("Manager Component")]
	[SerializeField] protected GameUIMgr gameUIMgr;
	[SerializeField] protected GameMgr gameMgr;
	[SerializeField] protected CharMgr charMgr;

	[Space(5f)]
	[Header("UI")]
	[SerializeField] protected GameObject goGroupChar;
	[SerializeField] protected GameObject goGroupSet;
	[SerializeField] protected GameObject goBtnChar;
	[SerializeField] protected GameObject goBtnSet;
	[SerializeField] protected GameObject goBtnCharFake;
	[SerializeField] protected GameObject goBtnSetFake;
	[SerializeField] protected UILabel lblBookTitle;
	[SerializeField] protected UILabel lblTabChar;
	[SerializeField] protected UILabel lblTabCharFake;

	[Space(5f)]
	[Header("Book Item")]
	[SerializeField] protected UIScrollView svChar;
	[SerializeField] protected UITable tblChar;
	[SerializeField] protected Transform trfTblChar;
	[SerializeField] protected GameObject prfCharItem;
	[SerializeField] protected AudioSource asCommon;				// Voice 

	/// <summary>
	/// Each entry shares its index with DataMgr.Instance.charDataList; the items are built once in
	/// CreateItems and refreshed in ReInitChar.
	/// </summary>
	protected BookItem[] bookItemList;


	void Awake()
	{
		// This is the same layout as TabCharPressed, so the character tab is selected on load. The
		// selected tab's real button is hidden and its fake shown, and the other tab is set the
		// opposite way.
		goBtnChar.SetActive(false);
		goBtnSet.SetActive(true);
		goBtnCharFake.SetActive(true);
		goBtnSetFake.SetActive(false);
		goGroupChar.SetActive(true);
		goGroupSet.SetActive(false);
	}

	// Use this for initialization
	void Start () 
	{	
		CreateItems();

		Localization();
	}

	public void Localization()
	{
		lblBookTitle.text = LocalizationText.GetText("all_book");
		lblTabChar.text = LocalizationText.GetText("all_char");
		lblTabCharFake.text = LocalizationText.GetText("all_char");
	}

	public void OpenPopupBook()
	{
		// The owned and upgraded flags are refreshed before the popup opens, so progress since
		// Start is shown.
		ReInitChar();
		gameUIMgr.OpenPopupBook();
	}

	public void TabCharPressed()
	{
		goBtnChar.SetActive(false);
		goBtnSet.SetActive(true);
		goBtnCharFake.SetActive(true);
		goBtnSetFake.SetActive(false);
		goGroupChar.SetActive(true);
		goGroupSet.SetActive(false);
	}

	public void TabSetPressed()
	{
		goBtnChar.SetActive(true);
		goBtnSet.SetActive(false);
		goBtnCharFake.SetActive(false);
		goBtnSetFake.SetActive(true);
		goGroupChar.SetActive(false);
		goGroupSet.SetActive(true);
	}

	protected void CreateItems()
	{
		bookItemList = new BookItem[DataMgr.Instance.charDataList.Length];
		
		UIAtlas atlas = DataMgr.Instance.GetAtlasCharIcon();
		
		// Logic
		for(int i = 0; i < DataMgr.Instance.charDataList.Length; i++)
		{
			GameObject obj = (GameObject)Instantiate(prfCharItem);
			// Names are zero-padded, with 6 minus base star first, so ordering by name puts higher
			// base stars first. For example, BaseStar 5, PType 2 and ID 17 give "001002_017".
			obj.name = string.Format("{0:000}{1:000}_{2:000}", 6-DataMgr.Instance.charDataList[i].BaseStar, DataMgr.Instance.charDataList[i].PType, DataMgr.Instance.charDataList[i].ID);
			bookItemList[i] = obj.GetComponent<BookItem>();
			bookItemList[i].transform.SetParent(trfTblChar);
			bookItemList[i].transform.localScale = Vector3.one;
			bookItemList[i].SetIndex( i );
			bookItemList[i].SetBookMgr( this );
			bookItemList[i].SetSound(asCommon);
			bookItemList[i].SetInfo( DataMgr.Instance.charDataList[i].BaseStar );
			
			// When no icon atlas is available, the item gets only the sprite path.
			if( null != atlas )
			{
				bookItemList[i].SetInfo(atlas, DataMgr.Instance.charDataList[i].Path);
			}
			else
			{
				bookItemList[i].SetInfo(DataMgr.Instance.charDataList[i].Path);
			}
				
			bookItemList[i].SetState( ( DataMgr.Instance.charDataList[i].Level > 0 ), ( DataMgr.Instance.charDataList[i].CurStar > DataMgr.Instance.charDataList[i].BaseStar ) );
		}
		
		tblChar.repositionNow = true;
		svChar.ResetPosition();
		
		// BugFix 7개 이상이 뜰 경우 스크롤이 안 움직이던 버그
		svChar.enabled = ( bookItemList.Length - 1 ) / tblChar.columns + 1 > 6;
	}
	
	public void ReInitChar()
	{
		// The method does nothing until both the data and the items built in Start exist.
		if(null == DataMgr.Instance.charDataList || null == bookItemList)
			return;
		
		for(int i = 0; i < DataMgr.Instance.charDataList.Length; i++)
		{
			bookItemList[i].SetState( ( DataMgr.Instance.charDataList[i].Level > 0 ), ( DataMgr.Instance.charDataList[i].CurStar > DataMgr.Instance.charDataList[i].BaseStar ) );
		}
	}

	public void BtnBookPressed(int index)
	{
		// A negative index is ignored. Otherwise the book is marked as the return point before the
		// character info opens and the book popup closes.
		if( index < 0 )
			return;

		gameUIMgr.SetReturnBook(true);
		charMgr.BtnCharInfoLv1PpPressed(index);
		gameUIMgr.ClosePopupBook();
	}
}
