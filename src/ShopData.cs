using SimpleSQL;

public class ShopData
{
	[PrimaryKey]
	public int ID { get; set; }
	/// <summary>
	/// Rows written without a BuyCount value read 0, never null.
	/// </summary>
	[NotNull, Default(0)]
	public int BuyCount { get; set; }
}
