/*
 * Holds one record of conditions, level range and reward. arBaseCond starts as five zeros per
 * instance, and TargetCond is a BigInteger auto-property, not a field.
 */
using System;
using UnityEngine;
using ScottGarland;

namespace SelroLin
{
	[Serializable]
	public class sAchieveData
	{
		public int ID;
		public string Path;
		public string Name;
		public int CondType;
		public BigInteger TargetCond
		{
			get; set;
		}
		public long[] arBaseCond = new long[5];
		public int AddCond;
		public int Level;
		public int MaxLevel;
		public int RewType;
		public int SubType;
		public long RewCnt;

		public int IHave;

	}
}
