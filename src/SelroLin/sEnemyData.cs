/*
 * Holds one enemy's stats and uses Unity's serialization callbacks to keep the BigInteger base
 * attack, defense and HP in step with three string fields, since Unity stores public fields but
 * not properties. OnBeforeSerialize writes the numbers as text, and OnAfterDeserialize parses them
 * back, filling in defaults for blank values. CurAtk, CurDef, CurHp and CurGold have no string
 * copy and are not carried through either callback.
 */
using UnityEngine;
using System.Xml.Serialization;
using ScottGarland;
using System;

namespace SelroLin

{
    [Serializable]
    public class sEnemyData : ISerializationCallbackReceiver
    {
        public string Path;
        public int StageType;
        public int MType;
        public int BType;
        public int CType;
        public int PType;
        public int CrtRate; // 치명타율      
        public float CrtPow; // 치명타 배수     
        public int AvoidRate;//회피율          
        public float DamDec; // 피해감소   
        public float AtkTime; // 공격 시간     
        public float AtkRangeMin; // 공격 범위     
        public float AtkRangeMax; // 공격 범위     
        public float MoveSpd; // 이동 속도     
        public int AtkCnt; // 공격 횟수      

        public int PassiveSkill;  // 패시브 스킬   
        public int ActiveSkill;  // 액티브 스킬   

        [XmlIgnore]
        public BigInteger BaseAtk { get; set; } // 기본 공격력    
        [XmlIgnore]
        public BigInteger BaseDef { get; set; }  // 기본 방어력    
        [XmlIgnore]
        public BigInteger BaseHp { get; set; }  // 기본 체력    

        [XmlIgnore]
        public BigInteger CurAtk { get; set; } // 현재 공격력    
        [XmlIgnore]
        public BigInteger CurDef { get; set; } // 현재 방어력    
        [XmlIgnore]
        public BigInteger CurHp { get; set; }  // 현재 체력    

        [XmlIgnore]
        public BigInteger CurGold { get; set; } // 현재 처치골드

        /// <summary>
        /// Text copies of the Base* properties; these strings are the values that actually get
        /// serialized.
        /// </summary>
        public string _BaseAtk; // 기본 공격력    
        public string _BaseDef; // 기본 방어력    
        public string _BaseHp; // 기본 체력    

        public sEnemyData()
        { }
        public void OnBeforeSerialize()
        {
            // A null property leaves the old text in place, so the field is written as whatever
            // was last loaded or set.
            if(BaseAtk != null)
            {
                _BaseAtk = BaseAtk.ToString();
            }
            if(BaseDef != null)
            {
                _BaseDef = BaseDef.ToString();
            }
            if(BaseHp != null)
            {
                _BaseHp = BaseHp.ToString();
            }
        }

        /// <summary>
        /// Blank text falls back to 100 attack, 100 defense and 1000 HP before parsing, so an enemy
        /// saved without these fields still gets non-null base stats.
        /// </summary>
        public void OnAfterDeserialize()
        {
            if (String.IsNullOrEmpty(_BaseAtk))
                _BaseAtk = "100";
            BaseAtk = new BigInteger(_BaseAtk);

            if (String.IsNullOrEmpty(_BaseDef))
                _BaseDef = "100";
            BaseDef = new BigInteger(_BaseDef);

            if (String.IsNullOrEmpty(_BaseHp))
                _BaseHp = "1000";
            BaseHp = new BigInteger(_BaseHp);
        }
    }
}
