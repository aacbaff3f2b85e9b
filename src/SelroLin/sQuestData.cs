/*
 * Quest record whose BigInteger BaseReward and BasePrice pass through Unity serialization as the
 * strings _BaseReward and _BasePrice, converted in the two callbacks. CurPrice and CurReward are
 * properties with no string copy, so they are neither serialized nor restored.
 */
using UnityEngine;
using System.Xml.Serialization;
using ScottGarland;
using System;

namespace SelroLin
{
    [Serializable]
    public class sQuestData : ISerializationCallbackReceiver
    {
        public int ID;
        public string Path;
        public string Name;
        public int RewardTime;
        public long Level;
        public bool AutoReward;

        public int Char1;
        public int Char2;
        public int Char3;
      
        public string _BaseReward;
        public string _BasePrice;
        [XmlIgnore]
        public BigInteger BaseReward { get; set; }
        [XmlIgnore]
        public BigInteger BasePrice { get; set; }
        [XmlIgnore]
        public BigInteger CurPrice { get; set; }
        [XmlIgnore]
        public BigInteger CurReward { get; set; }
       
        public sQuestData()
        { }
        public void OnBeforeSerialize()
        {
            // A null property leaves the existing text untouched.
            if (BaseReward != null)
            {
                _BaseReward = BaseReward.ToString();
            }
            if (BasePrice != null)
            {
                _BasePrice = BasePrice.ToString();
            }
        }

        public void OnAfterDeserialize()
        {
            // Blank reward text loads as 0 and blank price text as 100000000, so both properties
            // are non-null after loading.
            if (String.IsNullOrEmpty(_BaseReward))
                _BaseReward = "0";
            BaseReward = new BigInteger(_BaseReward);

            if (String.IsNullOrEmpty(_BasePrice))
                _BasePrice = "100000000";
            BasePrice = new BigInteger(_BasePrice);
        }

    }
}
