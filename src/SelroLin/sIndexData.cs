/*
 * Holds a Pattern and Voice pair. ToIndexDic groups JsonIndexData entries into a dictionary keyed
 * by Path, whose values are lists of per-WorldMap lists.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

namespace SelroLin
{
    [Serializable]
    public class sIndexData
    {
        public int Pattern;
        public string Voice;

        public sIndexData()
        {
        }

        public sIndexData(int iptrn, string voicename)
        {
            Pattern = iptrn;
            Voice = voicename;
        }

        public sIndexData(JsonIndexData data)
        {
            Pattern = data.Pattern;
            Voice = data.Voice;
        }

        /// <summary>
        /// WorldMap is 1-based: the path's outer list is padded with empty lists up to WorldMap,
        /// then the entry is appended to slot WorldMap - 1, in input order. Example: WorldMap 3
        /// then 1 for one path gives three lists, with entries in slots 2 and 0. A WorldMap below 1
        /// indexes -1 and throws.
        /// </summary>
        public static Dictionary<string, List<List<sIndexData>>> ToIndexDic(JsonIndexData[] datas)
        {
            Dictionary<string, List<List<sIndexData>>> rtvalue = new Dictionary<string, List<List<sIndexData>>>();
            for (int i = 0; i < datas.Length; i++)
            {
                string strpath = datas[i].Path;
                if (!rtvalue.ContainsKey(strpath)) rtvalue.Add(strpath, new List<List<sIndexData>>());
                while (rtvalue[strpath].Count < datas[i].WorldMap) rtvalue[strpath].Add(new List<sIndexData>());

                rtvalue[strpath][datas[i].WorldMap - 1].Add(new sIndexData(datas[i].Pattern, datas[i].Voice));
            }
            return rtvalue;
        }
    }
}
