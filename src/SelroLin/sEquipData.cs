/*
 * Keeps int values in a grid, EquipHave[item type][slot], and mirrors that grid into fifteen flat
 * int fields, because Unity's serializer stores neither jagged arrays nor properties. It stores
 * the BigInteger AccumEBox as the string _AccumEBox for the same reason. OnBeforeSerialize copies
 * the grid and AccumEBox into the flat fields, and OnAfterDeserialize rebuilds them. The EquipData
 * conversions use the same mapping: T fields are the IT_WEAPON row, D fields IT_ARMOR and H fields
 * IT_ACCESSARY, each in weapon, armor, necklace, ring, ear slot order. Edits made to EquipHave
 * reach the flat fields only when OnBeforeSerialize next runs.
 */
using System.Xml.Serialization;
using UnityEngine;
using ScottGarland;
using System;

namespace SelroLin
{
    [Serializable]
    public class sEquipData : ISerializationCallbackReceiver
    {
        /* [ Type  ,  Slot  ]
         * [ 무기/방어구/장신구 , 무기/방어구/목걸이/반지/귀걸이]
         */
        public int[][] EquipHave;
       
        /// <summary>
        /// These nine ints are stored as they are; every non-default constructor and ToEquipData
        /// copies all nine of them.
        /// </summary>
        public int ABox;
        public int TBox;
        public int DBox;
        public int HBox;

        public int WeaponBox;
        public int ArmorBox;
        public int NecklaceBox;
        public int RingBox;
        public int EarBox;


        /// <summary>
        /// Flat mirror of EquipHave: TX is EquipHave[IT_WEAPON][ES_X], DX is the IT_ARMOR row and
        /// HX the IT_ACCESSARY row, so DRing is EquipHave[IT_ARMOR][ES_RING]. These fields are what
        /// gets serialized, while ToEquipData reads the grid instead.
        /// </summary>
        public int TWeapon;
        public int TArmor;
        public int TNecklace;
        public int TRing;
        public int TEar;
        public int DWeapon;
        public int DArmor;
        public int DNecklace;
        public int DRing;
        public int DEar;
        public int HWeapon;
        public int HArmor;
        public int HNecklace;
        public int HRing;
        public int HEar;

        /// <summary>
        /// Text form of AccumEBox, written by OnBeforeSerialize and parsed by OnAfterDeserialize; a
        /// null or empty value loads as zero.
        /// </summary>
        public string _AccumEBox;

        /// <summary>
        /// An auto-property, so serializers that store only fields skip it; its value survives a
        /// save only through _AccumEBox.
        /// </summary>
        public BigInteger AccumEBox
        {
            get;
            set;
        }

        /// <summary>
        /// Leaves EquipHave null and AccumEBox unset; after deserialization, OnAfterDeserialize
        /// supplies both.
        /// </summary>
        public sEquipData()
        { }

        /// <summary>
        /// Takes the fifteen cell values in one array: indexes 0-4 go to the T fields, 5-9 to D and
        /// 10-14 to H, each in weapon, armor, necklace, ring, ear order, so ariget[8] becomes
        /// DRing. An array with fewer than fifteen entries throws IndexOutOfRangeException. Only
        /// the flat fields are set; EquipHave stays null until OnAfterDeserialize builds it, and
        /// OnBeforeSerialize's null check keeps these values in the meantime.
        /// </summary>
        public sEquipData(int[] ariget, int abox, int tbox, int dbox, int hbox,int wpbox, int 
            ambox, int nkbox, int rnbox, int erbox)
        {
            TWeapon = ariget[0];
            TArmor = ariget[1];
            TNecklace = ariget[2];
            TRing = ariget[3];
            TEar = ariget[4];

            DWeapon = ariget[5];
            DArmor = ariget[6];
            DNecklace = ariget[7];
            DRing = ariget[8];
            DEar = ariget[9];

            HWeapon = ariget[10];
            HArmor = ariget[11];
            HNecklace = ariget[12];
            HRing = ariget[13];
            HEar = ariget[14];

            ABox = abox;
            TBox = tbox;
            DBox = dbox;
            HBox = hbox;

            WeaponBox = wpbox;
            ArmorBox = ambox;
            NecklaceBox = nkbox;
            RingBox = rnbox;
            EarBox = erbox;

            // The int literal converts to a zero BigInteger, so OnBeforeSerialize writes "0"
            // instead of leaving _AccumEBox null.
            AccumEBox = 0;
        }

        /// <summary>
        /// Copies the grid cell by cell into newly allocated row arrays, so the copy and inputdata
        /// never share rows. inputdata.EquipHave must have all three rows filled. The flat T/D/H
        /// fields are not copied; OnBeforeSerialize refreshes them from the grid.
        /// </summary>
        public sEquipData(sEquipData inputdata)
        {           
            // Rows are sized ES_MAX, and only the five named slots are copied, so any cell beyond
            // them stays 0.
            EquipHave = new int[3][];
            EquipHave[(int)eItemType.IT_WEAPON] = new int[(int)eEquipSlot.ES_MAX];
            EquipHave[(int)eItemType.IT_ARMOR] = new int[(int)eEquipSlot.ES_MAX];
            EquipHave[(int)eItemType.IT_ACCESSARY] = new int[(int)eEquipSlot.ES_MAX];

            EquipHave[(int)eItemType.IT_WEAPON][(int)eEquipSlot.ES_WEAPON] = inputdata.EquipHave[(int)eItemType.IT_WEAPON][(int)eEquipSlot.ES_WEAPON];
            EquipHave[(int)eItemType.IT_WEAPON][(int)eEquipSlot.ES_ARMOR] = inputdata.EquipHave[(int)eItemType.IT_WEAPON][(int)eEquipSlot.ES_ARMOR];
            EquipHave[(int)eItemType.IT_WEAPON][(int)eEquipSlot.ES_NECKLACE] = inputdata.EquipHave[(int)eItemType.IT_WEAPON][(int)eEquipSlot.ES_NECKLACE];
            EquipHave[(int)eItemType.IT_WEAPON][(int)eEquipSlot.ES_RING] = inputdata.EquipHave[(int)eItemType.IT_WEAPON][(int)eEquipSlot.ES_RING];
            EquipHave[(int)eItemType.IT_WEAPON][(int)eEquipSlot.ES_EAR] = inputdata.EquipHave[(int)eItemType.IT_WEAPON][(int)eEquipSlot.ES_EAR];

            EquipHave[(int)eItemType.IT_ARMOR][(int)eEquipSlot.ES_WEAPON] = inputdata.EquipHave[(int)eItemType.IT_ARMOR][(int)eEquipSlot.ES_WEAPON];
            EquipHave[(int)eItemType.IT_ARMOR][(int)eEquipSlot.ES_ARMOR] = inputdata.EquipHave[(int)eItemType.IT_ARMOR][(int)eEquipSlot.ES_ARMOR];
            EquipHave[(int)eItemType.IT_ARMOR][(int)eEquipSlot.ES_NECKLACE] = inputdata.EquipHave[(int)eItemType.IT_ARMOR][(int)eEquipSlot.ES_NECKLACE];
            EquipHave[(int)eItemType.IT_ARMOR][(int)eEquipSlot.ES_RING] = inputdata.EquipHave[(int)eItemType.IT_ARMOR][(int)eEquipSlot.ES_RING];
            EquipHave[(int)eItemType.IT_ARMOR][(int)eEquipSlot.ES_EAR] = inputdata.EquipHave[(int)eItemType.IT_ARMOR][(int)eEquipSlot.ES_EAR];

            EquipHave[(int)eItemType.IT_ACCESSARY][(int)eEquipSlot.ES_WEAPON] = inputdata.EquipHave[(int)eItemType.IT_ACCESSARY][(int)eEquipSlot.ES_WEAPON];
            EquipHave[(int)eItemType.IT_ACCESSARY][(int)eEquipSlot.ES_ARMOR] = inputdata.EquipHave[(int)eItemType.IT_ACCESSARY][(int)eEquipSlot.ES_ARMOR];
            EquipHave[(int)eItemType.IT_ACCESSARY][(int)eEquipSlot.ES_NECKLACE] = inputdata.EquipHave[(int)eItemType.IT_ACCESSARY][(int)eEquipSlot.ES_NECKLACE];
            EquipHave[(int)eItemType.IT_ACCESSARY][(int)eEquipSlot.ES_RING] = inputdata.EquipHave[(int)eItemType.IT_ACCESSARY][(int)eEquipSlot.ES_RING];
            EquipHave[(int)eItemType.IT_ACCESSARY][(int)eEquipSlot.ES_EAR] = inputdata.EquipHave[(int)eItemType.IT_ACCESSARY][(int)eEquipSlot.ES_EAR];

            ABox = inputdata.ABox;
            TBox = inputdata.TBox;
            DBox = inputdata.DBox;
            HBox = inputdata.HBox;

            WeaponBox = inputdata.WeaponBox;
            ArmorBox = inputdata.ArmorBox;
            NecklaceBox = inputdata.NecklaceBox;
            RingBox = inputdata.RingBox;
            EarBox = inputdata.EarBox;

            // Assigns the AccumEBox reference itself; no new BigInteger is built here.
            AccumEBox    = inputdata.AccumEBox;
           
        }

        /// <summary>
        /// Builds the grid from a flat EquipData record using the same T/D/H mapping as
        /// OnAfterDeserialize, the reverse of ToEquipData.
        /// </summary>
        public sEquipData(EquipData inputdata)
        {
            EquipHave = new int[3][];
            EquipHave[(int)eItemType.IT_WEAPON] = new int[(int)eEquipSlot.ES_MAX];
            EquipHave[(int)eItemType.IT_ARMOR] = new int[(int)eEquipSlot.ES_MAX];
            EquipHave[(int)eItemType.IT_ACCESSARY] = new int[(int)eEquipSlot.ES_MAX];

            EquipHave[(int)eItemType.IT_WEAPON][(int)eEquipSlot.ES_WEAPON] = inputdata.TWeapon;
            EquipHave[(int)eItemType.IT_WEAPON][(int)eEquipSlot.ES_ARMOR] = inputdata.TArmor;
            EquipHave[(int)eItemType.IT_WEAPON][(int)eEquipSlot.ES_NECKLACE] = inputdata.TNecklace;
            EquipHave[(int)eItemType.IT_WEAPON][(int)eEquipSlot.ES_RING] = inputdata.TRing;
            EquipHave[(int)eItemType.IT_WEAPON][(int)eEquipSlot.ES_EAR] = inputdata.TEar;

            EquipHave[(int)eItemType.IT_ARMOR][(int)eEquipSlot.ES_WEAPON] = inputdata.DWeapon;
            EquipHave[(int)eItemType.IT_ARMOR][(int)eEquipSlot.ES_ARMOR] = inputdata.DArmor;
            EquipHave[(int)eItemType.IT_ARMOR][(int)eEquipSlot.ES_NECKLACE] = inputdata.DNecklace;
            EquipHave[(int)eItemType.IT_ARMOR][(int)eEquipSlot.ES_RING] = inputdata.DRing;
            EquipHave[(int)eItemType.IT_ARMOR][(int)eEquipSlot.ES_EAR] = inputdata.DEar;

            EquipHave[(int)eItemType.IT_ACCESSARY][(int)eEquipSlot.ES_WEAPON] = inputdata.HWeapon;
            EquipHave[(int)eItemType.IT_ACCESSARY][(int)eEquipSlot.ES_ARMOR] = inputdata.HArmor;
            EquipHave[(int)eItemType.IT_ACCESSARY][(int)eEquipSlot.ES_NECKLACE] = inputdata.HNecklace;
            EquipHave[(int)eItemType.IT_ACCESSARY][(int)eEquipSlot.ES_RING] = inputdata.HRing;
            EquipHave[(int)eItemType.IT_ACCESSARY][(int)eEquipSlot.ES_EAR] = inputdata.HEar;

            ABox = inputdata.ABox;
            TBox = inputdata.TBox;
            DBox = inputdata.DBox;
            HBox = inputdata.HBox;

            WeaponBox = inputdata.WeaponBox;
            ArmorBox = inputdata.ArmorBox;
            NecklaceBox = inputdata.NecklaceBox;
            RingBox = inputdata.RingBox;
            EarBox = inputdata.EarBox;

            // Parses EquipData's text form of AccumEBox; unlike OnAfterDeserialize, this
            // constructor substitutes nothing when that text is empty.
            AccumEBox = new BigInteger(inputdata.AccumEBox);
        }
       
        /// <summary>
        /// Flattens the grid back into an EquipData with ID fixed at 1. It reads EquipHave and
        /// AccumEBox directly, so both must be non-null, which holds after OnAfterDeserialize or
        /// either copying constructor.
        /// </summary>
        public EquipData ToEquipData()
        {
            return new EquipData
            {
                ID = 1,
                TWeapon = EquipHave[(int)eItemType.IT_WEAPON][(int)eEquipSlot.ES_WEAPON],
                TArmor = EquipHave[(int)eItemType.IT_WEAPON][(int)eEquipSlot.ES_ARMOR],
                TNecklace = EquipHave[(int)eItemType.IT_WEAPON][(int)eEquipSlot.ES_NECKLACE],
                TRing = EquipHave[(int)eItemType.IT_WEAPON][(int)eEquipSlot.ES_RING],
                TEar = EquipHave[(int)eItemType.IT_WEAPON][(int)eEquipSlot.ES_EAR],
                DWeapon = EquipHave[(int)eItemType.IT_ARMOR][(int)eEquipSlot.ES_WEAPON],
                DArmor = EquipHave[(int)eItemType.IT_ARMOR][(int)eEquipSlot.ES_ARMOR],
                DNecklace = EquipHave[(int)eItemType.IT_ARMOR][(int)eEquipSlot.ES_NECKLACE],
                DRing = EquipHave[(int)eItemType.IT_ARMOR][(int)eEquipSlot.ES_RING],
                DEar = EquipHave[(int)eItemType.IT_ARMOR][(int)eEquipSlot.ES_EAR],
                HWeapon = EquipHave[(int)eItemType.IT_ACCESSARY][(int)eEquipSlot.ES_WEAPON],
                HArmor = EquipHave[(int)eItemType.IT_ACCESSARY][(int)eEquipSlot.ES_ARMOR],
                HNecklace = EquipHave[(int)eItemType.IT_ACCESSARY][(int)eEquipSlot.ES_NECKLACE],
                HRing = EquipHave[(int)eItemType.IT_ACCESSARY][(int)eEquipSlot.ES_RING],
                HEar = EquipHave[(int)eItemType.IT_ACCESSARY][(int)eEquipSlot.ES_EAR],
                ABox = ABox,
                TBox = TBox,
                DBox = DBox,
                HBox = HBox,
                WeaponBox = WeaponBox,
                ArmorBox = ArmorBox,
                NecklaceBox = NecklaceBox,
                RingBox = RingBox,
                EarBox = EarBox,
                AccumEBox = AccumEBox.ToString(),                
            };
        }

        /// <summary>
        /// Runs before Unity writes the object: copies the grid into the fifteen flat fields and
        /// AccumEBox into _AccumEBox.
        /// </summary>
        public void OnBeforeSerialize()
        {
            // With no grid, as after the array constructor, the flat fields keep their current
            // values and are saved as they are.
            if(EquipHave != null)
            {
                TWeapon = EquipHave[(int)eItemType.IT_WEAPON][(int)eEquipSlot.ES_WEAPON];
                TArmor = EquipHave[(int)eItemType.IT_WEAPON][(int)eEquipSlot.ES_ARMOR];
                TNecklace = EquipHave[(int)eItemType.IT_WEAPON][(int)eEquipSlot.ES_NECKLACE];
                TRing = EquipHave[(int)eItemType.IT_WEAPON][(int)eEquipSlot.ES_RING];
                TEar = EquipHave[(int)eItemType.IT_WEAPON][(int)eEquipSlot.ES_EAR];

                DWeapon = EquipHave[(int)eItemType.IT_ARMOR][(int)eEquipSlot.ES_WEAPON];
                DArmor = EquipHave[(int)eItemType.IT_ARMOR][(int)eEquipSlot.ES_ARMOR];
                DNecklace = EquipHave[(int)eItemType.IT_ARMOR][(int)eEquipSlot.ES_NECKLACE];
                DRing = EquipHave[(int)eItemType.IT_ARMOR][(int)eEquipSlot.ES_RING];
                DEar = EquipHave[(int)eItemType.IT_ARMOR][(int)eEquipSlot.ES_EAR];

                HWeapon = EquipHave[(int)eItemType.IT_ACCESSARY][(int)eEquipSlot.ES_WEAPON];
                HArmor = EquipHave[(int)eItemType.IT_ACCESSARY][(int)eEquipSlot.ES_ARMOR];
                HNecklace = EquipHave[(int)eItemType.IT_ACCESSARY][(int)eEquipSlot.ES_NECKLACE];
                HRing = EquipHave[(int)eItemType.IT_ACCESSARY][(int)eEquipSlot.ES_RING];
                HEar = EquipHave[(int)eItemType.IT_ACCESSARY][(int)eEquipSlot.ES_EAR];

            }

            // A null AccumEBox leaves _AccumEBox unchanged; if that text is empty it loads as
            // zero.
            if(AccumEBox != null)
            {
                _AccumEBox = AccumEBox.ToString();
            }
        }

        /// <summary>
        /// Runs after Unity fills the fields: rebuilds the grid from the flat fields and AccumEBox
        /// from its text.
        /// </summary>
        public void OnAfterDeserialize()
        {
            // A new grid is allocated on every load, so any row array held elsewhere before
            // loading no longer belongs to this object.
            EquipHave = new int[3][];
            EquipHave[(int)eItemType.IT_WEAPON] = new int[(int)eEquipSlot.ES_MAX];
            EquipHave[(int)eItemType.IT_ARMOR] = new int[(int)eEquipSlot.ES_MAX];
            EquipHave[(int)eItemType.IT_ACCESSARY] = new int[(int)eEquipSlot.ES_MAX];

            // Same cell mapping as OnBeforeSerialize, in reverse: TWeapon goes back to
            // EquipHave[IT_WEAPON][ES_WEAPON], HEar to EquipHave[IT_ACCESSARY][ES_EAR].
            EquipHave[(int)eItemType.IT_WEAPON][(int)eEquipSlot.ES_WEAPON] = TWeapon;
            EquipHave[(int)eItemType.IT_WEAPON][(int)eEquipSlot.ES_ARMOR] = TArmor;
            EquipHave[(int)eItemType.IT_WEAPON][(int)eEquipSlot.ES_NECKLACE] = TNecklace;
            EquipHave[(int)eItemType.IT_WEAPON][(int)eEquipSlot.ES_RING] = TRing;
            EquipHave[(int)eItemType.IT_WEAPON][(int)eEquipSlot.ES_EAR] = TEar;

            EquipHave[(int)eItemType.IT_ARMOR][(int)eEquipSlot.ES_WEAPON] = DWeapon;
            EquipHave[(int)eItemType.IT_ARMOR][(int)eEquipSlot.ES_ARMOR] = DArmor;
            EquipHave[(int)eItemType.IT_ARMOR][(int)eEquipSlot.ES_NECKLACE] = DNecklace;
            EquipHave[(int)eItemType.IT_ARMOR][(int)eEquipSlot.ES_RING] = DRing;
            EquipHave[(int)eItemType.IT_ARMOR][(int)eEquipSlot.ES_EAR] = DEar;

            EquipHave[(int)eItemType.IT_ACCESSARY][(int)eEquipSlot.ES_WEAPON] = HWeapon;
            EquipHave[(int)eItemType.IT_ACCESSARY][(int)eEquipSlot.ES_ARMOR] = HArmor;
            EquipHave[(int)eItemType.IT_ACCESSARY][(int)eEquipSlot.ES_NECKLACE] = HNecklace;
            EquipHave[(int)eItemType.IT_ACCESSARY][(int)eEquipSlot.ES_RING] = HRing;
            EquipHave[(int)eItemType.IT_ACCESSARY][(int)eEquipSlot.ES_EAR] = HEar;

            // Null or empty text becomes "0", so the parse below never sees an empty string.
            if(String.IsNullOrEmpty(_AccumEBox))
            {
                _AccumEBox = "0";
            }

            // After this line AccumEBox is non-null, so ToEquipData and the next OnBeforeSerialize
            // can read it.
            AccumEBox = new BigInteger(_AccumEBox);
        }
    }
}
