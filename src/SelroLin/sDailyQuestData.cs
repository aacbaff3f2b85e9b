/*
 * Holds one record's path, name, condition target, reward fields and IHave value as plain fields.
 */
using System;
using UnityEngine;

namespace SelroLin
{
	[Serializable]
	public class sDailyQuestData
	{
		public int ID;
		public string Path;
		public string Name;
		public int CondType;
		public int TargetCond;
		public int RewType;
		public int SubType;
		public int RewCnt;

		public int IHave;
	}
}
