using UnityEngine;
using System;
using System.Security.Cryptography;
using SelroLin;

public class TableJsonFormat : MonoBehaviour
{
}
[Serializable]
public class ApkInfoFormat
{
    public string ApkVer;
}
[Serializable]
public class DatabaseInfoFormat
{
    /// <summary>
    /// Each data version number is compared separately, so only the monster, player or shop table
    /// that changed needs to be reloaded.
    /// </summary>
    public int ID;
    public int IDBVer;
    public int IDataVerMonster;
    public int IDataVerPlayer;
    public int IDataVerShop;
}
[Serializable]
public class PlayerFormat
{
    public int characterID;
    public string contents2;
    public float skillvalue; //액티브 기술 값
    public int skilltype; //기술 타입 기본: 0, 플레이어: 1, 버프: 2, 넉백: 3
    public float abillityvalue;
    public string name; //not use
    public string content; //기본 공격력 + XXX
    public int type; //1:기본, 2:특수	  
    public int ShopID;//무기인지 스킬인지 구별
    /// <summary>
    /// For player data the value packs the character id: a letter code of 38 followed by a
    /// two-digit number gives the range 3800 to 3899.
    /// </summary>
    public int CharNum;//무기에대한 레벨 (플레이어 데이터에서는 cid 알파배빗 5글자(38) + 2자리 숫자(100): 3800~3899)  
}
[Serializable]
public class MonsterFormat
{
    public int monsterID;
    public int monattacktype; //몬스터가 사용하는 공격방식 : 1: 레이저, 2:총알, 3:........
    public int bullettype; //몬스터가 사용하는 총알 타입(UscreenInGame.cs 변수리스트 참고)
    public int splitid; //몬스터가 죽었을 시 자식으로 생성할 몬스터 ID 값 
    public string name;
    public int hp;
    public float movespeed;
    public float attackspeed;
    public float bulletspeed;
    public int createwave; //몬스터가 등장할 웨이브 (0:보스, 1~7:필드웨이브, 8이상:웨이브안의 미션)
    /// <summary>
    /// The meaning depends on createwave: 0 gives the number of kills needed, 1 to 7 the spawn time
    /// in seconds, and 8 or more a free value.
    /// </summary>
    public int wavevalue; //createwave 0:처치해야하는 몬스터 마릿수(7외몬스터가 레이저를 쏘기 위해서도 사용이된다), 1~7:소환시간(초) 8이상:임의의수
    //몬스터가 레이져를 발사할 때 0:지속시간(초) 1:다음 발사까지 딜레이(초) 2:발사 중 이동속도 보정(%값을 정수로 표현) 3:레이저 크기 4:레이저 시작 각(도) 끝 각(도=빈값일 경우 끝각=시작각)
    public int montype; //일반몬스터, 전방공격몬스터, 방사형몬스터, 레이저몬스터,    몬스터 행동패턴이 별도로 필요하다.
}
[Serializable]
public class ShopDataFormat
{
    public int ID;
    public string IAPID;
    public int IPriceCash;
    public int IPriceGold;
}
[Serializable]
public class LevelDataFormat
{
    public int Ilevel;
    public float FAttack;
    public int ICrtRate;
    public float FFireSpeedMain;
    public float FFireSpeedSub;
    public int ILevelUpPrice;
}



[Serializable]
public class ItemDataFormat
{
    public int shopID;
    public int itemType;
    public string name;
    public string contents;
    public int count;
    public int imgNo;
}
[Serializable]
public class UserItemInfoFormat
{
    public int itemID;
    public int count;
    public int itemType;
    public string itemEndTime;
}

[Serializable]
public class UserInfoFormat
{
    public string id;
    public string email;
    public int gold;
    public int highScore;
    public string createTime;
    public string lastLoginDate;
    public string status;
}

[Serializable]
public class CharInfoFormat
{
    public int characterID;
    public int level;
    public int position;
    public int buyType;
}

[Serializable]
public class PlayerFormatAr
{
    public PlayerFormat[] characterData;
}
[Serializable]
public class MonsterFormatAr
{
    public MonsterFormat[] monsterData;
}
[Serializable]
public class ShopDataFormatAr
{
    public ShopDataFormat[] shopData;
}


[Serializable]
public class LevelDataFormatAr
{
    public LevelDataFormat[] characterLevelData;
}

[Serializable]
public class ItemDataFormatAr
{
    public ItemDataFormat[] itemData;
}


[Serializable]
public class LoginInfoFormat
{
    public UserInfoFormat userInfo;
    public CharInfoFormat[] userCharData;
    public UserItemInfoFormat[] userItemData;
}
public class TestData
{
    /// <summary>
    /// The primary key for the SimpleSQL table. Rows with the same ID are treated as one record.
    /// </summary>
    [SimpleSQL.PrimaryKey]
    public int ID { get; set; }
    public int BaseStar { get; set; }
    public string Name { get; set; }
    public long BaseAtk { get; set; }
    public long BaseDef { get; set; }
    public long BaseHp { get; set; }
    /// <summary>
    /// The price is a string so it can hold amounts beyond the range of long.
    /// </summary>
    public string BasePrice { get; set; }
    public float AtkTime { get; set; }
    public double AtkRange { get; set; }
    public int CurStar { get; set; }
    public int Level { get; set; }
}
