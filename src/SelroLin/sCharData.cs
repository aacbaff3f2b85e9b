using System.Xml.Serialization;
using UnityEngine;
using ScottGarland;
using System;

namespace SelroLin
{
    [Serializable]
    public class sCharData : ISerializationCallbackReceiver
    {
        public int ID;                                      // 식별자
        public string Path;                                 // 경로
        public string Name;                                 // 이름
        public int BType;
        public int WType;
        public int CType;
        public int PType;
        public int Rairity;
        public int BaseStar;                                // 기본 성급
        public int CrtRate;                                 // 치명타 확률 
        public float CrtPow;                                // 치명타 배수 
        public int AvoidRate;                               // 회피율
        public float DamDec;                                // 피해 감소율
        public float AtkTime;                               // 공격시간
        public float AtkRange;                              // 공격범위
        public float MoveSpd;                               // 이동속도
        public int AtkCnt;                                  // 공격 횟수
        public int PassiveSkill;                            // 패시브 스킬
        public int ActiveSkill;                             // 액티브 스킬
        public int KanoSkill;                               // 카노 스킬
        [XmlIgnore]
        public BigInteger BaseAtk { get; set; }     // 기본 공격력
        [XmlIgnore]
        public BigInteger BaseDef { get; set; }     // 기본 방어력
        [XmlIgnore]
        public BigInteger BaseHp { get; set; }      // 기본 체력
        [XmlIgnore]
        public BigInteger CurAtk { get; set; }                           // 현재 공격력
        [XmlIgnore]
        public BigInteger CurDef { get; set; }                           // 현재 방어력
        [XmlIgnore]
        public BigInteger CurHp { get; set; }                            // 현재 체력
        [XmlIgnore]
        public BigInteger CurPrice { get; set; }                         // 현재 가격
        public long Level;                                  // 현재 레벨
        public int Area;                                   // 현재 지역
        public long ReinStep;                              // 현재 강화 단계

        /// <summary>
        /// Only the fifth ability type is saved. The other four are fixed to their own index on
        /// load.
        /// </summary>
        public int AbilType5; // Serialize용.

        public int CurStar;                                 // 현재 성급


        public int CharCount;                               // 전체 영웅 수
        public int CharState;                               // 현재 영웅의 상태 (0 => 대기 , 1 => 파티배치 중 , 2 => 그 외 )
        public int IndexAtState;                            // 상태가 파티일때 파티 내에서 현재 영웅의 index

        [XmlIgnore]
        public BigInteger CurHpBattle { get; set; }                      // 전투중 현재 체력
        public int[] arAbilType = new int[5];// 현재 능력 타입
        public int[] arAbilLevel = new int[5];// 현재 능력 레벨
        public int[] arAbilEfcIndex = new int[5];// 현재 능력 가리키는 인덱스 
        public int PasvLevel;                               // 현재 패시브 레벨
        public int ActvLevel;                               // 현재 액티브 레벨
        public int KanoLevel;                               // 현재 카노 레벨

        public int[] arEquipLevel = new int[5];    // Equip Level
        public int[] arEquipEfcIndex = new int[5]; // Equip Efc
        public bool KanoPlay;                              // 현재 카노가 소유하고 있는 지에 대한 유무

        public bool SayoPlay;                               // 현재 사요가 소유하고 있는 지에 대한 유무
        public bool SummonGet;

        public string _BaseAtk;                             // 기본 공격력
        public string _BaseDef;                             // 기본 방어력
        public string _BaseHp;                              // 기본 체력

        public sCharData()
        {}

      
        /// <summary>
        /// BaseAtk, BaseDef and BaseHp are written as text only when set. Otherwise the old text
        /// stays in place.
        /// </summary>
        public void OnBeforeSerialize()
        {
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
            AbilType5 = arAbilType[4];
        }

        /// <summary>
        /// Empty text falls back to the defaults: 100 attack, 100 defense and 1000 HP.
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

            // arAbilType always comes back as {0, 1, 2, 3, AbilType5}, whatever values were stored
            // in its first four entries.
            for (int i = 0; i < arAbilType.Length; i++)
            {
                if (i != 4)
                    arAbilType[i] = i;
                else
                    arAbilType[4] = AbilType5;
            }
        }
    }
}
