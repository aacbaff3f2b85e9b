/*
 * Holds one record's ID and its reward type, subtype and count.
 */
using System;
using UnityEngine;

namespace SelroLin
{
    [Serializable]
    public class sAttendData
    {
        public int ID;

        public int RewType;
        public int SubType;
        public int RewCnt;
    }
}
