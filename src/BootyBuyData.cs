/*
 * SimpleSQL row keyed by ID; BootyIndex is non-null, defaulting to -1.
 */
using SimpleSQL;

public class BootyBuyData
{
	[PrimaryKey]
	public int ID { get; set; }
	[NotNull, Default((int)-1)]
	public int BootyIndex { get; set; }
}
