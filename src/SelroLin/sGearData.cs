/*
 * Plain serializable gear record of public int, float and string fields with no callbacks or
 * methods, so Unity and XML serialization store every field as it is.
 */
using UnityEngine;
using System.Xml.Serialization;
using System;

namespace SelroLin
{
    [Serializable]
    public class sGearData
    {
        public int ID;
        public string Name;
        public string Path;
        public int GType; // equip slot
        public int PType; // genre type (무기,방어구,..)
        public int BaseStar; // 성급
        public int MaterialID;
        public int SortOrder;
        public float EfcValue1; 
        public int EfcType2; 
        public float EfcValue2;
        public int IHave; // 몇강인지
        public int EquipCount;
    }
}
