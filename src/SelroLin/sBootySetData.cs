/*
 * Serializable set record whose five arrays each start with four entries. It has no callbacks, so
 * every field is saved as it stands.
 */
using UnityEngine;
using System.Xml.Serialization;
using System;

namespace SelroLin
{
    [Serializable]
    public class sBootySetData
    {
        public int ID;
        public string Name;
       
        public int BaseStar;
        public int Proper;
        public int[] arSetItem = new int[4];
        public int[] arEfcType = new int[4]; // 전투, 지역
        public float[] arBaseEfc = new float[4];
        public int[] arEfcBootySetIndex = new int[4];
        public bool[] arHaveItem = new bool[4];

    }
}
