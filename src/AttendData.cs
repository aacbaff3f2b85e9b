/*
 * SimpleSQL row keyed by AttendDate; Attend1 and Attend2 are non-null, default 0.
 */
using SimpleSQL;
using System;

public class AttendData
{
	[PrimaryKey]
	public DateTime AttendDate { get; set; }
	[NotNull, Default(0)]
	public int Attend1 { get; set; }
	[NotNull, Default(0)]
	public int Attend2 { get; set; }
}
