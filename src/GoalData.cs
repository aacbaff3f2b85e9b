using SimpleSQL;

public class GoalData
{
	[PrimaryKey]
	public int ID { get; set; }
	[NotNull, Default(0)]
	public int IHave { get; set; }

	/// <summary>
	/// Reward types of a goal (sGoalData.RewType), in the game's reward numbering (1 dia, 5
	/// promotion point, 9 equipment box, 14 N summon ticket, 15 S summon ticket). Int constants,
	/// not an enum: GoalMgr uses them as case labels of an int switch.
	/// </summary>
	public static class RTYPE
	{
		public const int Gem = 1;
		public const int CommandGrade = 5;
		public const int EquipBox = 9;
		public const int Hero = 14;
		public const int HeroSkin = 15;
	}
}
