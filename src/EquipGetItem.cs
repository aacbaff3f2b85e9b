using UnityEngine;

/// <summary>
/// Icon and count cell of the storage popups: an equipment box with the number held, or a gear
/// piece with the number just obtained. Display only.
/// </summary>
public class EquipGetItem : MonoBehaviour {

	/*	UI Contents	*/
	[SerializeField]	protected UISprite sprIcon;
	[SerializeField]	protected UISprite sprEBoxIcon;
	[SerializeField]	protected UILabel lblName;
	[SerializeField]	protected UILabel lblCount;

	public void SetAtlas(UIAtlas atlas)
	{
		sprIcon.atlas = atlas;
	}

	public void SetName(string strname)
	{
		lblName.text = strname;
	}

	/// <summary>
	/// Box of type iebox (image and overlay icon) and how many are held.
	/// </summary>
	public void SetInfoEBox(int iebox, int icount)
	{
		sprIcon.spriteName = Global.arStrEBoxImg[iebox];
		sprEBoxIcon.gameObject.SetActive(true);
		sprEBoxIcon.spriteName = Global.arStrEBoxIcon[iebox];
		SetCount(icount);
	}

	public void SetInfoEquip(string strname, string strpath)
	{
		lblName.text = strname;
		sprIcon.spriteName = strpath;
		sprEBoxIcon.gameObject.SetActive(false);
	}

	public void SetCount(int icount)
	{
		lblCount.text = string.Format("x{0:#,0}", icount);
	}
}
