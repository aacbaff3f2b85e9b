/// <summary>
/// Quest kinds.
/// </summary>
public enum E_QuestType
{
	MAINQUEST = 0,
}
