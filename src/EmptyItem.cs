using UnityEngine;

/// <summary>
/// Placeholder row at the end of a list. Its button calls a parameterless method, by name, on the
/// manager that made it (CharMgr opens the waiting list, BootyMgr the treasure shop).
/// </summary>
public class EmptyItem : MonoBehaviour {

	protected MonoBehaviour target;
	protected string strMethod;

	/*	UI Contents	*/
	[SerializeField]	protected UILabel lblEmpty;
	[SerializeField]	protected UIButtonIV btnEmpty;

	public void Localization()
	{
		lblEmpty.text = LocalizationText.GetText("all_addslot");
	}

	public void SetEmptyMethod(MonoBehaviour mgr, string strmethod, AudioSource ascommon)
	{
		target = mgr;
		strMethod = strmethod;
		btnEmpty.asBtnPressed = ascommon;
	}

	public void BtnEmptyPressed()
	{
		if (target == null || string.IsNullOrEmpty(strMethod))
			return;
		target.SendMessage(strMethod);
	}
}
