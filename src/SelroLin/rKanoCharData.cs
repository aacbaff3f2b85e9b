/*
 * rtKCStar pairs a CharIndex with a CurStar and nothing else, while rKanoCharData holds the same
 * pair plus Path, ReinStep and two flags. Index exposes the public m_Index, which no constructor
 * sets.
 */
using System;
using UnityEngine;

namespace SelroLin
{
    public class rtKCStar
    {
        public int CharIndex;
        public int CurStar;

        public rtKCStar()
        {

        }
        public rtKCStar(int charindex, int curstar)
        {
            CharIndex = charindex;
            CurStar = curstar;
        }
    }

    public class rKanoCharData : IReuseCellData
    {
        public int m_Index;

        public int CharIndex;
        public int CurStar;
        public string Path;
        public long ReinStep;
        public bool bKano;
        public bool bSelected;

        public rKanoCharData()
        {

        }
        public rKanoCharData(int charindex, int curstar, string strpath, long reinstep, bool bkano, bool bselect)
        {
            CharIndex = charindex;
            CurStar = curstar; ReinStep = reinstep;
            Path = strpath;
            bKano = bkano;
            bSelected = bselect;
        }

        public int Index
        {
            get { return m_Index; }
            set { m_Index = value; }
        }

        /// <summary>
        /// Rewrites every value except CharIndex and Path, so the entry keeps its identity and path
        /// while its star, step and flags are refreshed.
        /// </summary>
        public void ChangeInfo(int curstar, long reinstep, bool bkano, bool bselect)
        {
            CurStar = curstar; ReinStep = reinstep;
            bKano = bkano;
            bSelected = bselect;
        }
    }
}
