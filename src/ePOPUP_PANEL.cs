/// <summary>
/// Bottom menu index of GameUIMgr.BtnBotMenuPressed, as E_BOTTOM_MENU (2 is the dungeon).
/// </summary>
public enum ePOPUP_PANEL
{
	PANEL_PVPTITLE = 3,
}
