using UnityEngine;

/// <summary>
/// The home (index) screen. CharMgr shows the character shop's offers on it: each buy slot shows
/// its character's icon and a mark once that character is bought.
/// </summary>
public class IndexMgr : MonoBehaviour
{
	// Char Buy: one entry per CharBuyData row, as CharMgr.arCharBuyItem.
	[Header("Char Buy")]
	[SerializeField] protected UISprite[] arSprBuyChar;
	[SerializeField] protected GameObject[] arGoBuyComp;

	public void SetBuyChar(int islot, int icharindex)
	{
		if (islot < 0 || islot >= arSprBuyChar.Length)
		{
			return;
		}

		// The icon atlas is the one CharMgr and the other managers take from DataMgr.
		if (arSprBuyChar[islot].atlas == null)
		{
			arSprBuyChar[islot].atlas = DataMgr.Instance.GetAtlasCharIcon();
		}
		arSprBuyChar[islot].spriteName = DataMgr.Instance.charDataList[icharindex].Path;
	}

	public void SetBuyCharComp(int islot, bool bcomp)
	{
		if (islot < 0 || islot >= arGoBuyComp.Length)
		{
			return;
		}

		arGoBuyComp[islot].SetActive(bcomp);
	}
}
