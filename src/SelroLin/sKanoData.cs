/*
 * Stores ten int slots, each defaulting to -2, and converts them to and from the flat KanoData
 * record, with Slot0 through Slot9 mapped to arSlot[0] through arSlot[9].
 */
using UnityEngine;
using System;

namespace SelroLin
{
    [Serializable]
    public class sKanoData
    {
        public int[] arSlot = new int[] { -2, -2, -2, -2, -2, -2, -2, -2, -2, -2 };
      
        public sKanoData()
        { }

        /// <summary>
        /// Fills the slots from the arguments in order and pads the rest with -2; arguments past
        /// the tenth are ignored, so new sKanoData(5, 7) gives {5, 7, -2, ..., -2}.
        /// </summary>
        public sKanoData(params int[] islot)
        {
            for(int i = 0; i < arSlot.Length; i++)
            {
                if (i < islot.Length)
                {
                    arSlot[i] = islot[i];
                }
                else
                {
                    arSlot[i] = -2;
                }
            }          
           
        }

        public sKanoData(sKanoData inputdata)
        {
            // Clone makes a separate array, so changing one object's slots does not touch the
            // other's.
            arSlot = (int[])inputdata.arSlot.Clone();

        }

        public sKanoData(KanoData inputdata)
        {           
            arSlot[0] = inputdata.Slot0;
            arSlot[1] = inputdata.Slot1;
            arSlot[2] = inputdata.Slot2;
            arSlot[3] = inputdata.Slot3;
            arSlot[4] = inputdata.Slot4;
            arSlot[5] = inputdata.Slot5;
            arSlot[6] = inputdata.Slot6;
            arSlot[7] = inputdata.Slot7;
            arSlot[8] = inputdata.Slot8;
            arSlot[9] = inputdata.Slot9;
        }
        /// <summary>
        /// ID is fixed at 1.
        /// </summary>
        public KanoData ToKanoData()
        {
            return new KanoData
            {
                ID = 1,                
                Slot0 = arSlot[0] ,
                Slot1 = arSlot[1] ,
                Slot2 = arSlot[2] ,
                Slot3 = arSlot[3] ,
                Slot4 = arSlot[4] ,
                Slot5 = arSlot[5] ,
                Slot6 = arSlot[6] ,
                Slot7 = arSlot[7] ,
                Slot8 = arSlot[8] ,
                Slot9 = arSlot[9] ,
            };
        }
    }
}
