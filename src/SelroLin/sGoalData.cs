/*
 * Holds one record's condition and reward values; CondCnt and RewCnt are long, unlike the int type
 * fields.
 */
using System;
using UnityEngine;

namespace SelroLin
{
    [Serializable]
    public class sGoalData
    {
        public int ID;

        public int CondType;
        public long CondCnt;

        public int RewType;
        public int SubType;
        public long RewCnt;

        public int IHave;
    }



}
