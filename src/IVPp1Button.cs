using UnityEngine;

/// <summary>
/// A one-button popup: message, optional icon and a Yes button. Yes (or the back key, through the
/// owner) closes it first and then runs the callback given to Open.
/// </summary>
public class IVPp1Button : MonoBehaviour {

	[SerializeField]	protected UILabel lblMsg;
	[SerializeField]	protected UILabel lblYes;
	/// <summary>
	/// Icons by index (1 diamonds, 5 promotion points, 14/15 summon tickets, ...); -1 shows none.
	/// </summary>
	[SerializeField]	protected GameObject[] arGoIcon;
	[SerializeField]	protected TweenScale twsOpen;

	protected bool bOpen = false;
	protected System.Action actionYes;

	public bool IsOpen()
	{
		return bOpen;
	}

	/// <summary>
	/// Shows the popup. A null yes-label uses the common OK text.
	/// </summary>
	public void Open(string strmsg, int icon, string stryes, System.Action actionyes)
	{
		bOpen = true;
		actionYes = actionyes;
		lblMsg.text = strmsg;
		lblYes.text = (stryes != null) ? stryes : LocalizationText.GetText("all_ok");
		if (arGoIcon != null)
			for (int i = 0; i < arGoIcon.Length; i++)
				if (arGoIcon[i] != null)
					arGoIcon[i].SetActive(i == icon);
		gameObject.SetActive(true);
		if (twsOpen != null)
		{
			twsOpen.ResetToBeginning();
			twsOpen.PlayForward();
		}
	}

	public void BtnYesPressed()
	{
		if (!bOpen)
			return;
		bOpen = false;
		gameObject.SetActive(false);

		// Taken before running, so a callback that opens this popup again keeps its new action.
		System.Action action = actionYes;
		actionYes = null;
		if (action != null)
			action();
	}
}
