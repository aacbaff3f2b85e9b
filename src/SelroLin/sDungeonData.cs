using UnityEngine;
using System;

namespace SelroLin
{
	/// <summary>
	/// One difficulty of one dungeon (DataMgr.dungeonDataWList[Type][DgDiff]). SubType 0 makes the
	/// enemies immune to physical damage, 1 to magic damage, any other value neither. The three
	/// enemy slots give a DgEnemyData row and how many of it appear.
	/// </summary>
	[Serializable]
	public class sDungeonData
	{
		public int Type;
		public int DgDiff;
		public int SubType;
		public int[] arEnemyIndex = new int[3];
		public int[] arEnemyCnt = new int[3];

		public sDungeonData()
		{ }
	}
}
