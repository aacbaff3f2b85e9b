/*
 * Carries a few numeric and text settings plus three timestamps. The DateTime properties are the
 * working values, and inspectStart, inspectEnd and serverTime are their string forms for
 * serialization. OnBeforeSerialize formats the properties into those strings. OnAfterDeserialize
 * parses them back and normalizes line endings in inspectMsg.
 */
using System;
using System.Globalization;
using UnityEngine;

namespace SelroLin
{
    [Serializable]
    public class JsonGameData : ISerializationCallbackReceiver
    {
        public int gameVer;
        public int inspectNow;
        public string inspectMsg;
        public int logLevel;
        public string inspectStart;
        public string inspectEnd;
        public string serverTime;
        public DateTime inspectStartAt
        {
            get; set;
        }
        public DateTime inspectEndAt
        {
            get; set;
        }
        public DateTime serverTimeNow
        {
            get; set;
        }

        public void OnBeforeSerialize()
        {
            // Writes with a fixed 24-hour pattern. TryParse reads the value back using the invariant
            // culture.
            inspectStart = inspectStartAt.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
            inspectEnd = inspectEndAt.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
            serverTime = serverTimeNow.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
        }

        public void OnAfterDeserialize()
        {
            // An empty string, or one TryParse rejects, leaves the property untouched: its
            // previous value, or DateTime.MinValue on a fresh object. DateTimeStyles.None yields a
            // Kind of Unspecified.
            if (!string.IsNullOrEmpty(inspectStart))
            {
                DateTime cur = new DateTime();
                if (DateTime.TryParse(inspectStart, CultureInfo.InvariantCulture, DateTimeStyles.None, out cur))
                {
                    inspectStartAt = cur;
                }
            }

            if (!string.IsNullOrEmpty(inspectEnd))
            {
                DateTime cur = new DateTime();
                if (DateTime.TryParse(inspectEnd, CultureInfo.InvariantCulture, DateTimeStyles.None, out cur))
                {
                    inspectEndAt = cur;
                }
            }

            // Turns Windows line breaks into bare newlines, so "a\r\nb" becomes "a\nb"; a lone
            // carriage return is kept.
            if(!string.IsNullOrEmpty(inspectMsg))
            {
                inspectMsg = inspectMsg.Replace("\r\n", "\n");
            }

            if (!string.IsNullOrEmpty(serverTime))
            {
                DateTime cur = new DateTime();
                if (DateTime.TryParse(serverTime, CultureInfo.InvariantCulture, DateTimeStyles.None, out cur))
                {
                    serverTimeNow = cur;
                }
            }
        }
    }
}
