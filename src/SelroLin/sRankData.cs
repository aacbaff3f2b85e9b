/*
 * Holds one row's rank, player fields, score and a MyData flag. Index exposes the public m_Index,
 * which neither constructor sets.
 */
using System;
using UnityEngine;

namespace SelroLin
{
    [Serializable]
    public class sRankData : IReuseCellData
    {
        public int m_Index;
        public long Rank;
        public long PlayerID;
        public int PlayerIcon;
        public string PlayerName;
        public long Score;
        public bool MyData;


        #region constructor
        public sRankData()
        {

        }
        /// <summary>
        /// Derives MyData by comparing the player id with the last argument: ids 42 and 42 give
        /// true, 42 and 7 give false.
        /// </summary>
        public sRankData(long lrank, long iplayid, int iplayicon, string strname, long lscore, long imyid)
        {
            Rank = lrank; PlayerID = iplayid; PlayerIcon = iplayicon; PlayerName = strname;
            Score = lscore; MyData = (iplayid == imyid);
        }
        /// <summary>
        /// Sets MyData from the given flag without comparing ids.
        /// </summary>
        public sRankData(long lrank, long iplayid, int iplayicon, string strname, long lscore, bool bmydata)
        {
            Rank = lrank; PlayerID = iplayid; PlayerIcon = iplayicon; PlayerName = strname;
            Score = lscore; MyData = bmydata;
        }
        #endregion


        #region IReuseCellData
        public int Index
        {
            get { return m_Index; }
            set { m_Index = value; }
        }
        #endregion
    }
}
