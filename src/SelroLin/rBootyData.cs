/*
 * Holds one entry's values, with Efc and Price kept as text. Index reads and writes the public
 * m_Index, which neither constructor sets, so it stays 0 until assigned. UpdateInfo replaces only
 * Efc, Level and Price; Path, Name, Star and MaxLevel keep their constructed values.
 */
using System;
using UnityEngine;

namespace SelroLin
{
    public class rBootyData : IReuseCellData
    {
        public int m_Index;
        public string Path;
        public string Name;
        public int Star;
        public string Efc;
        public int Level;
        public int MaxLevel;
        public string Price;

        public rBootyData()
        {

        }
        public rBootyData(string strpath, string strname, int istar, string strefc, int ilevel, int imaxlevel, string strprice)
        {
            Path = strpath; Name = strname; Star = istar;
            Efc = strefc; Level = ilevel; MaxLevel = imaxlevel; Price = strprice;
        }

        public int Index
        {
            get { return m_Index; }
            set { m_Index = value; }
        }

        public void UpdateInfo(string strefc, int ilevel, string strprice)
        {
            Efc = strefc;
            Level = ilevel;
            Price = strprice;
        }
    }
}
