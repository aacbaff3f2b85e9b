/*
 * Holds one entry's ComposeIndex, BaseStar, Path and two counts. Neither constructor sets m_Index,
 * which Index exposes, so it stays 0 until assigned. ChangeInfo replaces only iHave and iCompose.
 */
using System;
using UnityEngine;

namespace SelroLin
{
    public class rComposeData : IReuseCellData
    {
        public int m_Index;
        public int ComposeIndex;
        public int BaseStar;
        public string Path;
        public int iHave;
        public int iCompose;

        public rComposeData()
        {

        }
        public rComposeData(int composeidx, int istar, string strpath, int ihave, int icompose)
        {
            ComposeIndex = composeidx;
            BaseStar = istar;
            Path = strpath;
            iHave = ihave;
            iCompose = icompose;
        }

        public int Index
        {
            get { return m_Index; }
            set { m_Index = value; }
        }

        public void ChangeInfo(int ihave, int icompose)
        {
            iHave = ihave;
            iCompose = icompose;
        }
    }
}
