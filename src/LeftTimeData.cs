using SimpleSQL;

public class LeftTimeData
{
	[PrimaryKey]
	public int ID { get; set; }
	/// <summary>
	/// Timer kind (E_LTDType, LeftTimeType, eLEFTTIME_SORTATION) and its number within the kind.
	/// </summary>
	[NotNull, Default(0)]
	public int TYPE { get; set; }
	[NotNull, Default(0)]
	public int NUM { get; set; }
	/// <summary>
	/// Seconds left; 0 means the timer has run out.
	/// </summary>
	[NotNull, Default(0)]
	public int LeftTime { get; set; }
}
