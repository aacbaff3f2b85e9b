/*
 * SimpleSQL row keyed by ID, with a non-null Level defaulting to 0.
 */
using SimpleSQL;

public class BootyData
{
	[PrimaryKey]
	public int ID { get; set; }
	[NotNull, Default(0)]
	public int Level { get; set; }
}
