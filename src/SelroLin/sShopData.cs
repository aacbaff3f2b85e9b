/*
 * Plain serializable shop entry of public fields only, with no callbacks and no BigInteger, so
 * Unity and XML serialization store it field for field. ItemCount1 to ItemCount4 are long, while
 * BuyPrice is a float.
 */
using UnityEngine;
using System.Xml.Serialization;
using ScottGarland;
using System;

namespace SelroLin
{
    [Serializable]
    public class sShopData
    {
        public int ID;
        public string Path;
        public string Name;
        public string Desc;
        public int ShopType;
        public int ItemType;
        public int SubType;
        public int SortOrder;
        public string ItemSKU;
        public int BuyMulti;
        public int ReBuyTime;
        public int BuyType;
        public float BuyPrice;
        public long ItemCount1;
        public long ItemCount2;
        public long ItemCount3;
        public long ItemCount4;
        public int BuyCount;
        public bool IsVisible;
    }
}
