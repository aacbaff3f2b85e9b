/*
 * Builds display strings for the UI: file sizes, weekday lists, durations, reward and item counts,
 * effect and ability values, condition texts and skill descriptions. Most methods clear one shared
 * StringBuilder, append localized labels fetched through LocalizationText.GetText, and return a
 * new string from it. Multi-entry summaries put one entry per line and fall back to "-" when
 * nothing was added. Callers must pass indexes that lie within the Global tables and DataMgr skill
 * data these methods read. Only the effect and ability methods check their index first and return
 * null when it is out of range.
 */
using UnityEngine;
using ScottGarland;
using System.Text;
using System.Collections.Generic;

/// <summary>
/// Methods that write to sbCombine clear it first, so text from an earlier call cannot leak into a
/// later one. A method that is partway through building text must not call another builder-based
/// method, because that call would wipe the partial text. GetItemCountText and GetAbilText call
/// CombineAllString only when nothing of their own is pending in the builder.
/// </summary>
public class StringMgr : Singleton<StringMgr> {
    /// <summary>
    /// Separates entries in the multi-line reward summaries and the next-level line in GetAbilText.
    /// </summary>
    private const string BREAKLINE = "\n";
    private const string BLANK = " ";
    /// <summary>
    /// Placed only between weekday names in GetDays, never before the first one.
    /// </summary>
    private const string COMMASPACE = ", ";
    StringBuilder sbCombine;

    public StringMgr() {
        // A capacity of 128 only avoids early regrowth; the builder still grows for longer text.
        sbCombine = new StringBuilder(128);
    }

    #region Basic

    /// <summary>
    /// Converts a byte count to a whole number of KB, MB or GB in 1024 steps using integer
    /// division, so every step truncates. For example, 1,500,000 bytes is 1464 KB, which is not
    /// under 1024, so the result is 1464 / 1024 = "1MB". Anything under 1024 bytes gives "0KB". GB
    /// is the largest unit, so 5 × 1024^4 bytes gives "5120GB".
    /// </summary>
    public string FileSize(long size)
    {
        sbCombine.Length = 0;
        long isize;
        isize = size / 1024;
        // A negative size also passes this test, so -2048 bytes yields "-2KB".
        if (isize<1024)
        {
            sbCombine.Append(isize);
            sbCombine.Append("KB");
            return sbCombine.ToString();
        }
        long icurp = isize / 1024;
        if (icurp<1024) {
            sbCombine.Append(icurp);
            sbCombine.Append("MB");
            return sbCombine.ToString();
        }
        long igurp = icurp/1024;
        sbCombine.Append(igurp);
        sbCombine.Append("GB");
        return sbCombine.ToString();
    }

    /// <summary>
    /// Counts width with each character whose UTF-8 form takes more than one byte counting 2 and
    /// every other character counting 1, so "A" followed by "é" gives 3. Each UTF-16 unit is
    /// measured on its own; a lone surrogate half is encoded as the 3-byte replacement character,
    /// so a character outside the Basic Multilingual Plane counts 4. An empty string gives 0, and a
    /// null string throws when Length is read.
    /// </summary>
    public static int GetLengthFH(string strtext)
    {
        int icount = 0;
        for (int i = strtext.Length - 1; i >= 0; --i)
        {
            // A one-element char array is allocated for every character in the string.
            if (System.Text.Encoding.UTF8.GetByteCount(new char[] { strtext[i] }) > 1)
            {
                icount+=2;
            }
            else
            {
                ++icount;
            }
        }
        return icount;
    }

    /// <summary>
    /// Joins the strings in argument order, appending nothing for null entries; with no arguments
    /// it returns an empty string. GetItemCountText and GetAbilText build their results through it.
    /// </summary>
    public string CombineAllString(params string[] strs) {
        sbCombine.Length = 0;
        for (int i = 0; i < strs.Length; i++)
        {
            if (strs[i] == null) {
                continue;
            }
            sbCombine.Append(strs[i]);
        }
        return sbCombine.ToString();
    }

    /// <summary>
    /// Works like CombineAllString for values of any type. StringBuilder.Append(object) appends
    /// each value's ToString() text, so numbers follow the current culture's format. Null values
    /// are skipped.
    /// </summary>
    public string CombineAll(params object[] objs)
    {
        sbCombine.Length = 0;
        for (int i = 0; i < objs.Length; i++)
        {
            if (objs[i] == null)
            {
                continue;
            }
            sbCombine.Append(objs[i]);
        }
        return sbCombine.ToString();
    }

    /// <summary>
    /// Lists the localized names of the days whose flags are set in days, always in
    /// Sunday-to-Saturday order regardless of which flags come first. Monday|Friday gives the
    /// all_monday text, ", ", then the all_friday text. With no flags set the result is an empty
    /// string, not "-".
    /// </summary>
    public string GetDays(Global.Days days) {
        sbCombine.Length = 0;
        // Records whether a name is already in the builder, so a separator is written only once a
        // second name follows.
        bool badd = false;
        if ((days & Global.Days.Sunday) == Global.Days.Sunday)
        {
            sbCombine.Append(LocalizationText.GetText("all_sunday"));
            badd = true;
        }
        if ((days & Global.Days.Monday) == Global.Days.Monday)
        {
            if (badd) {
                sbCombine.Append(COMMASPACE);
            }
            sbCombine.Append(LocalizationText.GetText("all_monday"));
            badd = true;
        }
        if ((days & Global.Days.Tuesday) == Global.Days.Tuesday)
        {
            if (badd)
            {
                sbCombine.Append(COMMASPACE);
            }
            sbCombine.Append(LocalizationText.GetText("all_tuesday"));
            badd = true;
        }
        if ((days & Global.Days.Wednesday) == Global.Days.Wednesday)
        {
            if (badd)
            {
                sbCombine.Append(COMMASPACE);
            }
            sbCombine.Append(LocalizationText.GetText("all_wednesday"));
            badd = true;
        }
        if ((days & Global.Days.Thursday) == Global.Days.Thursday)
        {
            if (badd)
            {
                sbCombine.Append(COMMASPACE);
            }
            sbCombine.Append(LocalizationText.GetText("all_thursday"));
            badd = true;
        }
        if ((days & Global.Days.Friday) == Global.Days.Friday)
        {
            if (badd)
            {
                sbCombine.Append(COMMASPACE);
            }
            sbCombine.Append(LocalizationText.GetText("all_friday"));
            badd = true;
        }
        if ((days & Global.Days.Saturday) == Global.Days.Saturday)
        {
            if (badd)
            {
                sbCombine.Append(COMMASPACE);
            }
            // Saturday is checked last, so no later name needs badd updated here.
            sbCombine.Append(LocalizationText.GetText("all_saturday"));
        }
        return sbCombine.ToString();
    }

    /// <summary>
    /// Formats a duration given in seconds. Zero or a negative value gives "00:00:00", and anything
    /// under one day (86400 s) gives hours:minutes:seconds. A day or more gives only a day count,
    /// rounded up and filled into the all_daycount template.
    /// </summary>
    public string GetTimeString(long itime) {
        string sres = null;
        if (itime <= 0) {
            sres = "00:00:00";
        }
        else if (itime < 3600 * 24)
        {
            // For example, 3725 s: 3725 / 3600 = 1 hour, and the remainder 125 gives 2 minutes and
            // 5 seconds, shown as "01:02:05".
            long ihour = (itime / 3600);
            itime %= 3600;
            long imin = (itime / 60);
            long isec = (itime % 60);
            // "#,00" pads hours to two digits and allows a group separator, which cannot appear
            // here because hours stay below 24.
            sres = string.Format("{0:#,00}:{1:00}:{2:00}", ihour, imin, isec);
        }
        else {
            // Any leftover seconds add a whole day: 90000 s is 1 day plus 3600 s, so it shows 2,
            // while exactly 86400 s shows 1.
            long iday = (itime / (3600 * 24));
            if (itime % (3600 * 24) != 0)
            {
                iday++;
            }
            sres = string.Format(LocalizationText.GetText("all_daycount"), iday);
        }
        return sres;
    }

    /// <summary>
    /// Gives the same output as the long overload once ftime is turned into whole seconds. The
    /// logic is repeated here rather than delegated, so keep the two in step when changing either.
    /// </summary>
    public string GetTimeString(double ftime)
    {
        string sres = null;
        // Convert.ToInt64 rounds to the nearest integer, and halves go to the even neighbour (2.5
        // becomes 2, 3.5 becomes 4), so the value is not truncated. NaN or a value beyond the long
        // range throws OverflowException.
        long itime = System.Convert.ToInt64(ftime);
        if (itime <= 0)
        {
            sres = "00:00:00";
        }
        else if (itime < 3600 * 24)
        {
            long ihour = (itime / 3600);
            itime %= 3600;
            long imin = (itime / 60);
            long isec = (itime % 60);
            sres = string.Format("{0:#,00}:{1:00}:{2:00}", ihour, imin, isec);
        }
        else 
        {
            long iday = (itime / (3600 * 24));
            if (itime % (3600 * 24) != 0)
            {
                iday++;
            }
            sres = string.Format(LocalizationText.GetText("all_daycount"), iday);
        }
        return sres;
    }

    /// <summary>
    /// Formats seconds as minutes:seconds with no hour field, so minutes keep growing: 125 gives
    /// "2:05" and 3725 gives "62:05". Zero or a negative value gives "00:00", which has a padded
    /// minute field unlike the normal output.
    /// </summary>
    public string GetTimeStringMin(int itime) {
        string sres = null;
        if (itime <= 0) {
            sres = "00:00";
        }
        else {
            long imin = (itime / 60);
            long isec = (itime % 60);
            // Minutes use "#,0", so they are not padded and take the current culture's group
            // separator from 1000 minutes on. With a comma separator, 60000 s shows "1,000:00".
            sres = string.Format("{0:#,0}:{1:00}", imin, isec);
        }
        return sres;
    }

    /// <summary>
    /// Returns one reward label with its amount for an item type code; any code not in the switch
    /// returns "-". Types 3 and 13 write the label, a plain space, and the count widened to a
    /// BigInteger and formatted by ToStringFormat. The other types fill the count into the
    /// all_cnteablank template after the label.
    /// </summary>
    public string GetItemCountText(int itemtype, int isubtype, int icount) {
        switch (itemtype) {
            case 1:
                return CombineAllString(LocalizationText.GetText("goods_dia"),
                    string.Format(LocalizationText.GetText("all_cnteablank"), icount));
            case 3:
                return CombineAllString(LocalizationText.GetText("goods_rein"), " ",
                    new BigInteger((long)icount).ToStringFormat());
            case 5:
                return CombineAllString(LocalizationText.GetText("goods_prom"),
                    string.Format(LocalizationText.GetText("all_cnteablank"), icount));
            case 9:
                // Here isubtype selects the localization key from Global.arStrEBoxName, so it must
                // be a valid index into that table.
                return CombineAllString(LocalizationText.GetText(Global.arStrEBoxName[isubtype]),
                    string.Format(LocalizationText.GetText("all_cnteablank"), icount));
            case 13:
                return CombineAllString(LocalizationText.GetText("goods_artf"), " ",
                    new BigInteger((long)icount).ToStringFormat());
            case 14:
                return CombineAllString(LocalizationText.GetText("goods_nsummon"),
                    string.Format(LocalizationText.GetText("all_cnteablank"), icount));
            case 15:
                return CombineAllString(LocalizationText.GetText("goods_ssummon"),
                    string.Format(LocalizationText.GetText("all_cnteablank"), icount));
            case 16:
                // For type 16, isubtype is not a table index; it is formatted into the
                // goods_csummon template itself.
                return CombineAllString(string.Format(LocalizationText.GetText("goods_csummon"), isubtype),
                    string.Format(LocalizationText.GetText("all_cnteablank"), icount));
            case 17:
                return CombineAllString(LocalizationText.GetText("goods_csummonset"),
                    string.Format(LocalizationText.GetText("all_cnteablank"), icount));
        }
        return "-";
    }

    /// <summary>
    /// Builds a multi-line reward summary from fixed slots. aritemcnt[0] to [3] hold the goods_dia,
    /// goods_prom, goods_nsummon and goods_ssummon amounts, so the array needs at least four
    /// elements. areboxcnt[i] is paired with the label key in Global.arStrEBoxName[i]. Only
    /// positive counts produce a line, and lines appear in that order.
    /// </summary>
    public string GetItemCountTextAll(int[] aritemcnt, int[] areboxcnt)
    {
        sbCombine.Length = 0;
        if (aritemcnt[0] > 0)
        {
            sbCombine.Append(LocalizationText.GetText("goods_dia"));
            sbCombine.Append(string.Format(LocalizationText.GetText("all_cnteablank"), aritemcnt[0]));
        }

        if (aritemcnt[1] > 0)
        {
            // A newline is added only when something has already been written, so the result has
            // no leading or trailing line break.
            if (sbCombine.Length > 0)
            {
                sbCombine.Append(BREAKLINE);
            }
            sbCombine.Append(LocalizationText.GetText("goods_prom"));
            sbCombine.Append(string.Format(LocalizationText.GetText("all_cnteablank"), aritemcnt[1]));
        }

        if (aritemcnt[2] > 0)
        {
            if (sbCombine.Length > 0)
            {
                sbCombine.Append(BREAKLINE);
            }
            sbCombine.Append(LocalizationText.GetText("goods_nsummon"));
            sbCombine.Append(string.Format(LocalizationText.GetText("all_cnteablank"), aritemcnt[2]));
        }
        if (aritemcnt[3] > 0)
        {
            if (sbCombine.Length > 0)
            {
                sbCombine.Append(BREAKLINE);
            }
            sbCombine.Append(LocalizationText.GetText("goods_ssummon"));
            sbCombine.Append(string.Format(LocalizationText.GetText("all_cnteablank"), aritemcnt[3]));
        }

        // areboxcnt must not be longer than Global.arStrEBoxName, since the same index reads both.
        for (int i = 0; i < areboxcnt.Length; ++i)
        {
            if (areboxcnt[i] > 0)
            {
                if (sbCombine.Length > 0)
                {
                    sbCombine.Append(BREAKLINE);
                }
                sbCombine.Append(LocalizationText.GetText(Global.arStrEBoxName[i]));
                sbCombine.Append(string.Format(LocalizationText.GetText("all_cnteablank"), areboxcnt[i]));
            }
        }

        // When every count is zero or negative the summary is "-", the same fallback
        // GetItemCountText uses for unknown types.
        if (sbCombine.Length == 0)
        {
            sbCombine.Append("-");
        }
        return sbCombine.ToString();
    }

    /// <summary>
    /// Builds the same summary as the two-array overload, then adds lines for list entries of item
    /// type 3 (goods_rein) and 13 (goods_artf). Entries of any other type add nothing, and a null
    /// or empty list adds nothing.
    /// </summary>
    public string GetItemCountTextAll(int[] aritemcnt, int[] areboxcnt, List<SelroLin.ItemCount> items)
    {
        sbCombine.Length = 0;
        if (aritemcnt[0] > 0)
        {
            sbCombine.Append(LocalizationText.GetText("goods_dia"));
            sbCombine.Append(string.Format(LocalizationText.GetText("all_cnteablank"), aritemcnt[0]));
        }

        if (aritemcnt[1] > 0)
        {
            if (sbCombine.Length > 0)
            {
                sbCombine.Append(BREAKLINE);
            }
            sbCombine.Append(LocalizationText.GetText("goods_prom"));
            sbCombine.Append(string.Format(LocalizationText.GetText("all_cnteablank"), aritemcnt[1]));
        }

        if (aritemcnt[2] > 0)
        {
            if (sbCombine.Length > 0)
            {
                sbCombine.Append(BREAKLINE);
            }
            sbCombine.Append(LocalizationText.GetText("goods_nsummon"));
            sbCombine.Append(string.Format(LocalizationText.GetText("all_cnteablank"), aritemcnt[2]));
        }
        if (aritemcnt[3] > 0)
        {
            if (sbCombine.Length > 0)
            {
                sbCombine.Append(BREAKLINE);
            }
            sbCombine.Append(LocalizationText.GetText("goods_ssummon"));
            sbCombine.Append(string.Format(LocalizationText.GetText("all_cnteablank"), aritemcnt[3]));
        }

        for (int i = 0; i < areboxcnt.Length; ++i)
        {
            if (areboxcnt[i] > 0)
            {
                if (sbCombine.Length > 0)
                {
                    sbCombine.Append(BREAKLINE);
                }
                sbCombine.Append(LocalizationText.GetText(Global.arStrEBoxName[i]));
                sbCombine.Append(string.Format(LocalizationText.GetText("all_cnteablank"), areboxcnt[i]));
            }
        }

        if (items != null && items.Count > 0) {
            for (int i = 0; i < items.Count; i++) {
                if (items[i] == null)
                {
                    continue;
                }
                // This guard skips only entries whose type is -1 and whose count is 0 at the same
                // time. A type 3 or 13 entry with count 0 still adds a line showing its amount.
                if (items[i].itemType == -1 &&
                    items[i].itemCount == 0)
                {
                    continue;
                }
                switch (items[i].itemType) {
                    case 3:
                        if (sbCombine.Length > 0)
                        {
                            sbCombine.Append(BREAKLINE);
                        }
                        sbCombine.Append(LocalizationText.GetText("goods_rein"));
                        sbCombine.Append(" ");
                        // The int count is widened to long for the BigInteger constructor and then
                        // formatted the same way as types 3 and 13 in GetItemCountText.
                        sbCombine.Append(new BigInteger((long)items[i].itemCount).ToStringFormat());
                        break;
                    case 13:
                        if (sbCombine.Length > 0)
                        {
                            sbCombine.Append(BREAKLINE);
                        }
                        sbCombine.Append(LocalizationText.GetText("goods_artf"));
                        sbCombine.Append(" ");
                        sbCombine.Append(new BigInteger((long)items[i].itemCount).ToStringFormat());
                        break;
                    default:
                        break;
                }
            }
        }

        if (sbCombine.Length == 0)
        {
            sbCombine.Append("-");
        }
        return sbCombine.ToString();
    }

    /// <summary>
    /// Uses the same line layout as the array overloads but reads amounts from data, which must not
    /// be null. GameDia and GamePromPoint are tested with IsZero and printed with
    /// ToStringFormatComma, so a negative amount in either still produces a line. NSummons,
    /// SSummons and each EBoxes element must be positive to appear.
    /// </summary>
    public string GetItemCountTextAll(SelroLin.jAllGoodsData data)
    {
        sbCombine.Length = 0;
        if (!data.GameDia.IsZero)
        {
            sbCombine.Append(LocalizationText.GetText("goods_dia"));
            sbCombine.Append(string.Format(LocalizationText.GetText("all_cnteablank"), data.GameDia.ToStringFormatComma()));
        }

        if (!data.GamePromPoint.IsZero)
        {
            if (sbCombine.Length > 0)
            {
                sbCombine.Append(BREAKLINE);
            }
            sbCombine.Append(LocalizationText.GetText("goods_prom"));
            sbCombine.Append(string.Format(LocalizationText.GetText("all_cnteablank"), data.GamePromPoint.ToStringFormatComma()));
        }

        if (data.NSummons > 0)
        {
            if (sbCombine.Length > 0)
            {
                sbCombine.Append(BREAKLINE);
            }
            sbCombine.Append(LocalizationText.GetText("goods_nsummon"));
            sbCombine.Append(string.Format(LocalizationText.GetText("all_cnteablank"), data.NSummons));
        }
        if (data.SSummons > 0)
        {
            if (sbCombine.Length > 0)
            {
                sbCombine.Append(BREAKLINE);
            }
            sbCombine.Append(LocalizationText.GetText("goods_ssummon"));
            sbCombine.Append(string.Format(LocalizationText.GetText("all_cnteablank"), data.SSummons));
        }

        // EBoxes[i] is paired with Global.arStrEBoxName[i], so EBoxes must not be longer than that
        // table.
        for (int i = 0; i < data.EBoxes.Length; ++i)
        {
            if (data.EBoxes[i] > 0)
            {
                if (sbCombine.Length > 0)
                {
                    sbCombine.Append(BREAKLINE);
                }
                sbCombine.Append(LocalizationText.GetText(Global.arStrEBoxName[i]));
                sbCombine.Append(string.Format(LocalizationText.GetText("all_cnteablank"), data.EBoxes[i]));
            }
        }

        if (sbCombine.Length == 0)
        {
            sbCombine.Append("-");
        }
        return sbCombine.ToString();
    }

    /// <summary>
    /// Summarizes data as the overload above does, plus at most one more line for item. That line
    /// appears only when item is non-null, not type -1, has a positive count, and is type 3 or 13.
    /// </summary>
    public string GetItemCountTextAll(SelroLin.jAllGoodsData data, SelroLin.ItemCount item)
    {
        sbCombine.Length = 0;
        if (!data.GameDia.IsZero)
        {
            sbCombine.Append(LocalizationText.GetText("goods_dia"));
            sbCombine.Append(string.Format(LocalizationText.GetText("all_cnteablank"), data.GameDia.ToStringFormatComma()));
        }

        if (!data.GamePromPoint.IsZero)
        {
            if (sbCombine.Length > 0)
            {
                sbCombine.Append(BREAKLINE);
            }
            sbCombine.Append(LocalizationText.GetText("goods_prom"));
            sbCombine.Append(string.Format(LocalizationText.GetText("all_cnteablank"), data.GamePromPoint.ToStringFormatComma()));
        }

        if (data.NSummons > 0)
        {
            if (sbCombine.Length > 0)
            {
                sbCombine.Append(BREAKLINE);
            }
            sbCombine.Append(LocalizationText.GetText("goods_nsummon"));
            sbCombine.Append(string.Format(LocalizationText.GetText("all_cnteablank"), data.NSummons));
        }
        if (data.SSummons > 0)
        {
            if (sbCombine.Length > 0)
            {
                sbCombine.Append(BREAKLINE);
            }
            sbCombine.Append(LocalizationText.GetText("goods_ssummon"));
            sbCombine.Append(string.Format(LocalizationText.GetText("all_cnteablank"), data.SSummons));
        }

        for (int i = 0; i < data.EBoxes.Length; ++i)
        {
            if (data.EBoxes[i] > 0)
            {
                if (sbCombine.Length > 0)
                {
                    sbCombine.Append(BREAKLINE);
                }
                sbCombine.Append(LocalizationText.GetText(Global.arStrEBoxName[i]));
                sbCombine.Append(string.Format(LocalizationText.GetText("all_cnteablank"), data.EBoxes[i]));
            }
        }

        // This guard is stricter than the list filter in the other overloads: a zero count or a
        // type of -1 alone is enough to leave the item out.
        if (item != null && item.itemType != -1 && item.itemCount > 0)
        {
            switch (item.itemType)
            {
                case 3:
                    if (sbCombine.Length > 0)
                    {
                        sbCombine.Append(BREAKLINE);
                    }
                    sbCombine.Append(LocalizationText.GetText("goods_rein"));
                    sbCombine.Append(" ");
                    sbCombine.Append(new BigInteger((long)item.itemCount).ToStringFormat());
                    break;
                case 13:
                    if (sbCombine.Length > 0)
                    {
                        sbCombine.Append(BREAKLINE);
                    }
                    sbCombine.Append(LocalizationText.GetText("goods_artf"));
                    sbCombine.Append(" ");
                    sbCombine.Append(new BigInteger((long)item.itemCount).ToStringFormat());
                    break;
                default:
                    break;
            }
        }

        if (sbCombine.Length == 0)
        {
            sbCombine.Append("-");
        }
        return sbCombine.ToString();
    }

    /// <summary>
    /// Summarizes data, then adds one line for each list entry of type 3 or 13. Entries are
    /// filtered as in the array-plus-list overload: nulls are skipped, as are entries whose type is
    /// -1 and whose count is 0 together.
    /// </summary>
    public string GetItemCountTextAll(SelroLin.jAllGoodsData data, List<SelroLin.ItemCount> items)
    {
        sbCombine.Length = 0;
        if (!data.GameDia.IsZero)
        {
            sbCombine.Append(LocalizationText.GetText("goods_dia"));
            sbCombine.Append(string.Format(LocalizationText.GetText("all_cnteablank"), data.GameDia.ToStringFormatComma()));
        }

        if (!data.GamePromPoint.IsZero)
        {
            if (sbCombine.Length > 0)
            {
                sbCombine.Append(BREAKLINE);
            }
            sbCombine.Append(LocalizationText.GetText("goods_prom"));
            sbCombine.Append(string.Format(LocalizationText.GetText("all_cnteablank"), data.GamePromPoint.ToStringFormatComma()));
        }

        if (data.NSummons > 0)
        {
            if (sbCombine.Length > 0)
            {
                sbCombine.Append(BREAKLINE);
            }
            sbCombine.Append(LocalizationText.GetText("goods_nsummon"));
            sbCombine.Append(string.Format(LocalizationText.GetText("all_cnteablank"), data.NSummons));
        }
        if (data.SSummons > 0)
        {
            if (sbCombine.Length > 0)
            {
                sbCombine.Append(BREAKLINE);
            }
            sbCombine.Append(LocalizationText.GetText("goods_ssummon"));
            sbCombine.Append(string.Format(LocalizationText.GetText("all_cnteablank"), data.SSummons));
        }

        for (int i = 0; i < data.EBoxes.Length; ++i)
        {
            if (data.EBoxes[i] > 0)
            {
                if (sbCombine.Length > 0)
                {
                    sbCombine.Append(BREAKLINE);
                }
                sbCombine.Append(LocalizationText.GetText(Global.arStrEBoxName[i]));
                sbCombine.Append(string.Format(LocalizationText.GetText("all_cnteablank"), data.EBoxes[i]));
            }
        }

        if (items != null && items.Count > 0)
        {
            for (int i = 0; i < items.Count; i++)
            {
                if (items[i] == null)
                {
                    continue;
                }
                if (items[i].itemType == -1 &&
                    items[i].itemCount == 0)
                {
                    continue;
                }
                switch (items[i].itemType)
                {
                    case 3:
                        if (sbCombine.Length > 0)
                        {
                            sbCombine.Append(BREAKLINE);
                        }
                        sbCombine.Append(LocalizationText.GetText("goods_rein"));
                        sbCombine.Append(" ");
                        sbCombine.Append(new BigInteger((long)items[i].itemCount).ToStringFormat());
                        break;
                    case 13:
                        if (sbCombine.Length > 0)
                        {
                            sbCombine.Append(BREAKLINE);
                        }
                        sbCombine.Append(LocalizationText.GetText("goods_artf"));
                        sbCombine.Append(" ");
                        sbCombine.Append(new BigInteger((long)items[i].itemCount).ToStringFormat());
                        break;
                    default:
                        break;
                }
            }
        }


        // If data holds no positive amounts and no list entry is type 3 or 13, the result falls
        // back to "-".
        if (sbCombine.Length == 0)
        {
            sbCombine.Append("-");
        }
        return sbCombine.ToString();
    }

    /// <summary>
    /// Fills the msg_getcolor template with the localized label as argument 0 and the count as
    /// argument 1, for types 1, 5, 9, 14 and 15. Any other type returns "-", including 3, 13, 16
    /// and 17, which GetItemCountText does handle.
    /// </summary>
    public string GetItemColorText(int itemtype, int isubtype, int icount)
    {
        switch (itemtype)
        {
            case 1:
                return string.Format(LocalizationText.GetText("msg_getcolor"),
                    LocalizationText.GetText("goods_dia"), icount);
            case 5:
                return string.Format(LocalizationText.GetText("msg_getcolor"),
                    LocalizationText.GetText("goods_prom"), icount);
            case 9:
                // For type 9, isubtype must be a valid index into Global.arStrEBoxName.
                return string.Format(LocalizationText.GetText("msg_getcolor"),
                    LocalizationText.GetText(Global.arStrEBoxName[isubtype]), icount);
            case 14:
                return string.Format(LocalizationText.GetText("msg_getcolor"),
                    LocalizationText.GetText("goods_nsummon"), icount);
            case 15:
                return string.Format(LocalizationText.GetText("msg_getcolor"),
                    LocalizationText.GetText("goods_ssummon"), icount);
        }
        return "-";
    }

    /// <summary>
    /// Formats an effect value with the template whose key is Global.arEFC_Text[iefctype]. An index
    /// outside that table returns null instead of throwing.
    /// </summary>
    public string GetEfcText(int iefctype, float fvalue) {
        if (iefctype < 0 || iefctype >= Global.arEFC_Text.Length) {
            return null;
        }
        string sres = null;
        switch (iefctype) {
            case 32:
            case 33:
                // Types 32 and 33 show fvalue as a whole percent: it is scaled by 100, raised by
                // 0.4 and truncated toward zero, so fractions of .6 and above round up. For
                // example, 0.157 gives 15.7 + 0.4 = 16.1, shown as 16, while 0.155 gives 15.9,
                // shown as 15.
                int ipercent = (int)(fvalue * 100 + 0.4f);
                sres = string.Format(LocalizationText.GetText(Global.arEFC_Text[iefctype]), ipercent);
                break;
            default:
                // Other types pass the raw float, so the number of decimals depends on the
                // template's own format.
                sres = string.Format(LocalizationText.GetText(Global.arEFC_Text[iefctype]), fvalue);
                break;
        }
        return sres;
    }

    /// <summary>
    /// Builds the current-level text as GetEfcText does, then, unless bmaxlevel is set, adds a
    /// newline and the all_nextlv0 template filled with fnextvalue as passed. An unknown iefctype
    /// returns null before either part is built.
    /// </summary>
    public string GetAbilText(int iefctype, float fvalue, float fnextvalue, bool bmaxlevel) {
        if (iefctype < 0 || iefctype >= Global.arEFC_Text.Length)
        {
            return null;
        }
        string sres = null;
        switch (iefctype)
        {
            case 32:
            case 33:
                int ipercent = (int)(fvalue * 100 + 0.4f);
                sres = string.Format(LocalizationText.GetText(Global.arEFC_Text[iefctype]), ipercent);
                if (bmaxlevel)
                {
                    return sres;
                }
                return CombineAllString(sres,
                    BREAKLINE,
                    string.Format(LocalizationText.GetText("all_nextlv0"), fnextvalue));
            default:
                sres = string.Format(LocalizationText.GetText(Global.arEFC_Text[iefctype]), fvalue);
                if (bmaxlevel)
                {
                    return sres;
                }
                return CombineAllString(sres,
                    BREAKLINE,
                    string.Format(LocalizationText.GetText("all_nextlv0"), fnextvalue));
        }
    }

    /// <summary>
    /// Gives the same text as GetEfcText for the same arguments: a whole percent for types 32 and
    /// 33, the raw value otherwise, and null for an index outside Global.arEFC_Text.
    /// </summary>
    public string GetAbilTextCur(int iefctype, float fvalue)
    {
        if (iefctype < 0 || iefctype >= Global.arEFC_Text.Length)
        {
            return null;
        }
        string sres = null;
        switch (iefctype)
        {
            case 32:
            case 33:
                int ipercent = (int)(fvalue * 100 + 0.4f);
                sres = string.Format(LocalizationText.GetText(Global.arEFC_Text[iefctype]), ipercent);
                break;
            default:
                sres = string.Format(LocalizationText.GetText(Global.arEFC_Text[iefctype]), fvalue);
                break;
        }
        return sres;
    }

    /// <summary>
    /// Fills the condition template Global.arStr_Cond[condindex] with condvalue formatted by
    /// ToStringFormat; index 2 and every other index are formatted the same way. condindex is not
    /// checked here, so it must lie within that table.
    /// </summary>
    public string GetCondText(int condindex, BigInteger condvalue) {
        string sres = null;
        switch (condindex)
        {
            case 2:
                sres = string.Format(LocalizationText.GetText(Global.arStr_Cond[condindex]), condvalue.ToStringFormat());
                break;
            default:
                sres = string.Format(LocalizationText.GetText(Global.arStr_Cond[condindex]), condvalue.ToStringFormat());
                break;
        }
        return sres;
    }

    /// <summary>
    /// Builds a skill description from DataMgr.Instance.skillDataList[iskillindex]. Each value
    /// grows linearly from its base as Base + (level - 1) × Inc, and the skill's Con template is
    /// filled with the values its case group uses, in a fixed order. A skill index that matches no
    /// case returns null, and an index outside skillDataList fails at the lookup.
    /// </summary>
    public string GetSkillText(int iskillindex, int iskilllevel)
    {
        string sres = null;
        // A level of 0 or below is treated as level 1, and the level then becomes a zero-based
        // step count. For example, base 10, increment 2 and level 3 give 10 + 2 × 2 = 14, while
        // level 1 gives the base value alone.
        if (iskilllevel <= 0)
        {
            iskilllevel = 1;
        }
        iskilllevel -= 1;
        int iintval = 0;
        int iintv2 = 0;
        float fval = 0.0f, fv2 = 0.0f, fval3 = 0.0f;
        switch (iskillindex)
        {
            case 0:
            case 1:
            case 2:
            case 4:
            case 5:
            case 6:
            case 8:
            case 24:
            case 30:
            case 32:
            case 33:
            case 34:
            case 49:
            case 50:
            case 53:
            case 54:
            case 57:
            case 58:
            case 59:
            case 64:
            case 65:
            case 69:
            case 70:
            case 71:
            case 72:
            case 73:
            case 74:
            case 75:
            case 76:
            case 79:
            case 81:
            case 83:
                // Groups differ only in which values they compute and the order they pass them,
                // which must match the {n} placeholders in that skill's Con. Moving an index to
                // another group changes what each placeholder shows.
                fval = DataMgr.Instance.skillDataList[iskillindex].BaseValueF[0] + iskilllevel * DataMgr.Instance.skillDataList[iskillindex].IncValueF[0];
                sres = string.Format(DataMgr.Instance.skillDataList[iskillindex].Con, fval);
                break;
            case 13:
            case 27:
            case 29:
            case 31:
            case 40:
            case 43:
            case 56:
            case 61:
            case 82:
            case 85:
            case 86:
                fval = DataMgr.Instance.skillDataList[iskillindex].BaseValueF[0] + iskilllevel * DataMgr.Instance.skillDataList[iskillindex].IncValueF[0];
                // The duration uses BaseTime and IncTime with the same linear rule as the other
                // values.
                fval3 = DataMgr.Instance.skillDataList[iskillindex].BaseTime + iskilllevel * DataMgr.Instance.skillDataList[iskillindex].IncTime;
                sres = string.Format(DataMgr.Instance.skillDataList[iskillindex].Con, fval, fval3);
                break;
            case 23:
            case 28:
            case 48:
                fval = DataMgr.Instance.skillDataList[iskillindex].BaseValueF[0] + iskilllevel * DataMgr.Instance.skillDataList[iskillindex].IncValueF[0];
                // Groups that read a second float value need BaseValueF and IncValueF to hold at
                // least two entries for this skill.
                fv2 = DataMgr.Instance.skillDataList[iskillindex].BaseValueF[1] + iskilllevel * DataMgr.Instance.skillDataList[iskillindex].IncValueF[1];
                sres = string.Format(DataMgr.Instance.skillDataList[iskillindex].Con, fval, fv2);
                break;
            case 26:
            case 35:
            case 36:
            case 38:
            case 41:
            case 42:
            case 45:
            case 46:
            case 51:
            case 55:
            case 66:
            case 77:
            case 78:
            case 84:
                fval = DataMgr.Instance.skillDataList[iskillindex].BaseValueF[0] + iskilllevel * DataMgr.Instance.skillDataList[iskillindex].IncValueF[0];
                fv2 = DataMgr.Instance.skillDataList[iskillindex].BaseValueF[1] + iskilllevel * DataMgr.Instance.skillDataList[iskillindex].IncValueF[1];
                fval3 = DataMgr.Instance.skillDataList[iskillindex].BaseTime + iskilllevel * DataMgr.Instance.skillDataList[iskillindex].IncTime;
                sres = string.Format(DataMgr.Instance.skillDataList[iskillindex].Con, fval, fv2, fval3);
                break;
            case 14:
            case 16:
            case 60:
            case 63:
            case 67:
            case 68:
                fval = DataMgr.Instance.skillDataList[iskillindex].BaseValueF[0] + iskilllevel * DataMgr.Instance.skillDataList[iskillindex].IncValueF[0];
                // Integer values come from BaseValueI and IncValueI and stay int, so they show no
                // fractional part unless the template formats one.
                iintval = DataMgr.Instance.skillDataList[iskillindex].BaseValueI[0] + iskilllevel * DataMgr.Instance.skillDataList[iskillindex].IncValueI[0];
                sres = string.Format(DataMgr.Instance.skillDataList[iskillindex].Con, fval, iintval);
                break;
            case 11:
            case 17:
            case 18:
            case 20:
            case 25:
            case 52:
            case 62:
            case 87:
                fval = DataMgr.Instance.skillDataList[iskillindex].BaseValueF[0] + iskilllevel * DataMgr.Instance.skillDataList[iskillindex].IncValueF[0];
                fval3 = DataMgr.Instance.skillDataList[iskillindex].BaseTime + iskilllevel * DataMgr.Instance.skillDataList[iskillindex].IncTime;
                iintval = DataMgr.Instance.skillDataList[iskillindex].BaseValueI[0] + iskilllevel * DataMgr.Instance.skillDataList[iskillindex].IncValueI[0];
                sres = string.Format(DataMgr.Instance.skillDataList[iskillindex].Con, fval, fval3, iintval);
                break;
            case 19:
            case 21:
                fval = DataMgr.Instance.skillDataList[iskillindex].BaseValueF[0] + iskilllevel * DataMgr.Instance.skillDataList[iskillindex].IncValueF[0];
                fval3 = DataMgr.Instance.skillDataList[iskillindex].BaseTime + iskilllevel * DataMgr.Instance.skillDataList[iskillindex].IncTime;
                iintval = DataMgr.Instance.skillDataList[iskillindex].BaseValueI[0] + iskilllevel * DataMgr.Instance.skillDataList[iskillindex].IncValueI[0];
                // ReuseTime is inserted as stored, without a per-level increment, and takes
                // argument 2, ahead of the integer value.
                sres = string.Format(DataMgr.Instance.skillDataList[iskillindex].Con, fval, fval3, DataMgr.Instance.skillDataList[iskillindex].ReuseTime, iintval);
                break;
            case 12:
            case 39:
                fval = DataMgr.Instance.skillDataList[iskillindex].BaseValueF[0] + iskilllevel * DataMgr.Instance.skillDataList[iskillindex].IncValueF[0];
                fv2 = DataMgr.Instance.skillDataList[iskillindex].BaseValueF[1] + iskilllevel * DataMgr.Instance.skillDataList[iskillindex].IncValueF[1];
                iintval = DataMgr.Instance.skillDataList[iskillindex].BaseValueI[0] + iskilllevel * DataMgr.Instance.skillDataList[iskillindex].IncValueI[0];
                sres = string.Format(DataMgr.Instance.skillDataList[iskillindex].Con, fval, fv2, iintval);
                break;
            case 37:
            case 47:
            case 80:
                fval = DataMgr.Instance.skillDataList[iskillindex].BaseValueF[0] + iskilllevel * DataMgr.Instance.skillDataList[iskillindex].IncValueF[0];
                fv2 = DataMgr.Instance.skillDataList[iskillindex].BaseValueF[1] + iskilllevel * DataMgr.Instance.skillDataList[iskillindex].IncValueF[1];
                fval3 = DataMgr.Instance.skillDataList[iskillindex].BaseTime + iskilllevel * DataMgr.Instance.skillDataList[iskillindex].IncTime;
                iintval = DataMgr.Instance.skillDataList[iskillindex].BaseValueI[0] + iskilllevel * DataMgr.Instance.skillDataList[iskillindex].IncValueI[0];
                sres = string.Format(DataMgr.Instance.skillDataList[iskillindex].Con, fval, fv2, fval3, iintval);
                break;
            case 22:
                fval = DataMgr.Instance.skillDataList[iskillindex].BaseValueF[0] + iskilllevel * DataMgr.Instance.skillDataList[iskillindex].IncValueF[0];
                fv2 = DataMgr.Instance.skillDataList[iskillindex].BaseValueF[1] + iskilllevel * DataMgr.Instance.skillDataList[iskillindex].IncValueF[1];
                iintval = DataMgr.Instance.skillDataList[iskillindex].BaseValueI[0] + iskilllevel * DataMgr.Instance.skillDataList[iskillindex].IncValueI[0];
                // ReuseTime is argument 2 and the integer value argument 3 here; this case has no
                // duration.
                sres = string.Format(DataMgr.Instance.skillDataList[iskillindex].Con, fval, fv2, DataMgr.Instance.skillDataList[iskillindex].ReuseTime, iintval);
                break;
            case 7:
                iintval = DataMgr.Instance.skillDataList[iskillindex].BaseValueI[0] + iskilllevel * DataMgr.Instance.skillDataList[iskillindex].IncValueI[0];
                sres = string.Format(DataMgr.Instance.skillDataList[iskillindex].Con, iintval);
                break;
            case 3:
            case 9:
            case 10:
            case 15:
                iintval = DataMgr.Instance.skillDataList[iskillindex].BaseValueI[0] + iskilllevel * DataMgr.Instance.skillDataList[iskillindex].IncValueI[0];
                // The second integer reads index 1 of BaseValueI and IncValueI, so both need at
                // least two entries.
                iintv2 = DataMgr.Instance.skillDataList[iskillindex].BaseValueI[1] + iskilllevel * DataMgr.Instance.skillDataList[iskillindex].IncValueI[1];
                sres = string.Format(DataMgr.Instance.skillDataList[iskillindex].Con, iintval, iintv2);
                break;
            case 44:
                // This skill's text shows only the level-scaled duration.
                fval3 = DataMgr.Instance.skillDataList[iskillindex].BaseTime + iskilllevel * DataMgr.Instance.skillDataList[iskillindex].IncTime;
                sres = string.Format(DataMgr.Instance.skillDataList[iskillindex].Con, fval3);
                break;
            // Unlisted indexes leave sres null, which is what the caller receives.
            default:
                break;
        }
        return sres;
    }

    #endregion
}
