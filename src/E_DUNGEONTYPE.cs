/// <summary>
/// Dungeons (DgClearData.Type, sDungeonData.Type); MAX is the count and matches the Global dungeon
/// tables.
/// </summary>
public enum E_DUNGEONTYPE
{
	MAX = 5,
}
