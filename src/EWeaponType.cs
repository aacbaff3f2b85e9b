/// <summary>
/// sCharData.WType. ARC is the type that moves along the axis; SWORD and MONK are melee and use
/// spawn pool 1 (BattleMgr.SetBattle/TeamsAndTargets).
/// </summary>
public enum EWeaponType
{
	ARC = 0,
	SWORD = 1,
	MONK = 2,
	STAFF = 3,
}
