/*
 * Holds Diff, SubType, the reward values and a Playable flag, set once by the six-argument
 * constructor with no update method. Index exposes the public m_Index, which stays 0 until
 * assigned.
 */
using System;
using UnityEngine;

namespace SelroLin
{
    public class rDgDiffData : IReuseCellData
    {
        public int m_Index;
        public int Diff;
        public int SubType;
        public string RewardArtf;
        public int RewardEBox;
        public int EBoxType;
        public bool Playable;

        public rDgDiffData()
        {

        }
        public rDgDiffData(int idiff, int isubtype, string strreward, int ireward, int ieboxtype, bool bplayable)
        {
            Diff = idiff; SubType = isubtype;
            RewardArtf = strreward; RewardEBox = ireward; EBoxType = ieboxtype;
            Playable = bplayable;
        }

        public int Index
        {
            get { return m_Index; }
            set { m_Index = value; }
        }
    }
}
