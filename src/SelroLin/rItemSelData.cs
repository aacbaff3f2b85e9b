/*
 * Holds one item's index, grade, path and two flags. Index exposes the public m_Index, which stays
 * 0 until assigned.
 */
using System;
using UnityEngine;

namespace SelroLin
{
    public class rItemSelData : IReuseCellData
    {
        public int m_Index;
        public int ItemIndex;
        public int ItemGrade;
        public string Path;
        public bool bUse;
        public bool bSelected;

        public rItemSelData()
        {

        }
        public rItemSelData(int itemindex, int itemgrade, string strpath, bool buse, bool bselect)
        {
            ItemIndex = itemindex; ItemGrade = itemgrade; Path = strpath;
            bUse = buse;
            bSelected = bselect;
        }

        public int Index
        {
            get { return m_Index; }
            set { m_Index = value; }
        }

        /// <summary>
        /// The three ChangeInfo overloads widen step by step: this one sets only bSelected, the
        /// next adds bUse and the last adds ItemGrade. None of them touches ItemIndex or Path.
        /// </summary>
        public void ChangeInfo(bool bselect)
        {
            bSelected = bselect;
        }
        public void ChangeInfo(bool buse, bool bselect)
        {
            bUse = buse;
            bSelected = bselect;
        }
        public void ChangeInfo(int itemgrade, bool buse, bool bselect)
        {
            ItemGrade = itemgrade;
            bUse = buse;
            bSelected = bselect;
        }

    }
}
