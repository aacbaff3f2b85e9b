/// <summary>
/// Bottom menu index of GameUIMgr.BtnBotMenuPressed (DungeonMgr opens menu 2, the dungeon).
/// </summary>
public enum E_BOTTOM_MENU
{
	CHAR = 0,
}
