using SimpleSQL;

/// <summary>
/// Table kept for operator skills; only created and dropped, never read.
/// </summary>
public class OSkillData
{
	[PrimaryKey]
	public int ID { get; set; }
}
