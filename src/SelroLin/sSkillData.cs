using UnityEngine;
using System;

namespace SelroLin
{
	/// <summary>
	/// One skill (DataMgr.skillDataList, indexed by skill index). Type 0 is a passive skill, any
	/// other an active one. The F values are fractions once loaded (the table and the server hold
	/// percentages); a skill at level n (0 = first level) is Base + n * Inc.
	/// </summary>
	[Serializable]
	public class sSkillData
	{
		public int ID;
		public string Path;
		public string Name;
		// Description format; takes the values StringMgr.GetSkillText passes, {0}..{3}.
		public string Con;
		public float ReuseTime;
		public int Type;
		public int[] BaseValueI = new int[2];
		public int[] IncValueI = new int[2];
		public float[] BaseValueF = new float[2];
		public float[] IncValueF = new float[2];
		public float BaseTime;
		public float IncTime;

		public sSkillData()
		{ }
	}
}
