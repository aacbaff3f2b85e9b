using SimpleSQL;

public class DatabaseInfo
{
	[PrimaryKey]
	public int ID { get; set; }
	/// <summary>
	/// Schema version of the local database; a new database starts at the latest, 10.
	/// </summary>
	[NotNull, Default(10)]
	public int DBVer { get; set; }
}
