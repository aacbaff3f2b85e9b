/*
 * Plain serializable record of public fields plus three arrays of length 3. CurPrice is a
 * BigInteger property that XML serialization skips, and it has no string copy or callback, so it
 * is not saved.
 */
using UnityEngine;
using System.Xml.Serialization;
using ScottGarland;
using System;

namespace SelroLin
{
    [Serializable]
    public class sBootyData
    {
        public int ID;
        public string Path;
        public string Name;
        public int SetType;
        public int BaseStar;
     
        public int MaxLevel;
        public int Proper;  
        public long BasePrice;
        [XmlIgnore]
        public BigInteger CurPrice { get; set; }
        public int Level;
        public int[] arEfcType = new int[3];
        public float[] arCurEfc = new float[3];
        public int[] arEfcBootyIndex = new int[3];
       
    }

}
