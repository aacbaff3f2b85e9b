/*
 * SimpleSQL row keyed by ID; CharIndex defaults to -1, CharBuy is required.
 */
using SimpleSQL;

public class CharBuyData
{
	[PrimaryKey]
	public int ID { get; set; }
	[NotNull, Default((int)-1)]
	public int CharIndex { get; set; }
	[NotNull]
	public bool CharBuy { get; set; }
}
