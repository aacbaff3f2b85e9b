// Stand-in for the game's server: attendance, the save snapshot, dungeons and relics, mail, the
// achievement/daily/goal rewards, auto quests, curios and the ad log.
// Error codes as the client reads them: 6 invalid request, 7 not enough dia (or no dungeon ticket),
// 9 invalid data / no such mail, 10 already received.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;

public sealed partial class GameServer
{
    // ---- attendance and save --------------------------------------------------------------------------

    /// <summary>Once per server day a new attendance: the day's AttendData reward goes to the
    /// wallet/boxes and the day counter moves on; a new character-shop offer each day.
    /// attendData.ID is the number of days already attended (the client shows day ID + 1, and
    /// reads 20 as the start of the next round).</summary>
    object Attend(Player p, JsonElement b)
    {
        DateTime now = Now();
        p.Locale = I(b, "locale");
        bool isNew = p.LastAttend.Date != now.Date;
        if (isNew)
        {
            int d = p.AttendDays;
            p.AttendId = d == 0 ? 0 : (d - 1) % Const.AttendCycle + 1;
            if (tables.Attend.Count > 0)
            {
                var row = tables.Attend[d % Math.Min(Const.AttendCycle, tables.Attend.Count)];
                Credit(p, row.RewType, row.SubType, row.RewCnt, new Recv());
            }
            p.AttendDays++;
            p.LastAttend = now;
        }
        if (p.ShopDay != now.Date) RollShop(p, now);
        bool newBuy = p.ShopNew;
        p.ShopNew = false;

        return new
        {
            attendData = new
            {
                ID = p.AttendId,
                Locale = p.Locale,
                Attend1 = p.AttendDays,
                Attend2 = (p.AttendDays - 1) / Const.AttendCycle + 1,
                AttendDate = Stamp(p.LastAttend),
            },
            goods = Goods(p),
            equipData = Equip(p),
            charBuyDatas = new
            {
                index = -1,
                IsNewBuy = newBuy,
                items = Enumerable.Range(0, p.ShopChars.Length).Select(i => new { ID = i, CharIndex = p.ShopChars[i], CharBuy = p.ShopBought[i] }).ToArray(),
            },
            // No event dungeon is running.
            evDgData = new { ID = -1, DgName = "", DgJoinTime = 0, DgJoinMax = 0, DgMonConst1 = 0f, _StartAt = Stamp(DateTime.MinValue), _EndAt = Stamp(DateTime.MinValue) },
            evDgStageDatas = Array.Empty<object>(),
            evDgRewardDatas = Array.Empty<object>(),
            playEvDgData = new { MatCount = 0, MatUse = 0, BestDiff = 0, DgJoin = 0, DgCount = 0, DgWinCount = 0, arRewCount = Array.Empty<int>() },
            isNewAttend = isNew,
            serverTime = Stamp(now),
        };
    }

    /// <summary>The client's periodic save. Kept as the player's save where the client is the
    /// owner of the value: stage best, dungeon tickets, the box counts and total, the point mirrors,
    /// the levels of owned characters (level, rein step, abilities 1–4), relic levels and auto quests.
    /// The wallet, character ownership, stars and copies stay the server's.</summary>
    object MainDaily(Player p, JsonElement b)
    {
        var play = O(b, "playData");
        if (play.ValueKind == JsonValueKind.Object)
        {
            p.StageBest = Math.Max(1, L(play, "StageBest", p.StageBest));
            if (Has(play, "DgJoin")) p.DgJoin = Math.Max(0, I(play, "DgJoin"));
            if (Has(play, "_GameReinPoint")) p.ReinPoint = S(play, "_GameReinPoint");
            if (Has(play, "_GameArtfPoint")) p.ArtfPoint = S(play, "_GameArtfPoint");
        }
        var eq = O(b, "equipData");
        if (eq.ValueKind == JsonValueKind.Object)
        {
            for (int i = 0; i < 9; i++) if (Has(eq, BoxNames[i])) p.Boxes[i] = Math.Max(0, I(eq, BoxNames[i]));
            var acc = Amount(S(eq, "_AccumEBox"));
            if (acc > p.AccumEBox && acc <= long.MaxValue) p.AccumEBox = (long)acc;
        }
        foreach (var c in Items(b, "charItems"))
        {
            var ch = OwnedChar(p, I(c, "ID", -1));
            if (ch == null || L(c, "Level") <= 0) continue;
            ch.Level = L(c, "Level");
            ch.ReinStep = Math.Max(0, L(c, "ReinStep"));
            for (int i = 0; i < 4; i++) ch.Abil[i] = Math.Clamp(I(c, "AbilLevel" + (i + 1)), 0, Const.arI_AbilMaxLevel[i]);
            ch.CharState = I(c, "CharState");
        }
        foreach (var r in Items(b, "bootyItems"))
        {
            int id = I(r, "ID", -1), lv = I(r, "Level");
            if (id < 0) continue;
            if (lv > 0) p.Relics[id] = lv; else p.Relics.Remove(id);
        }
        foreach (var q in Items(b, "questItems"))
            if (B(q, "AutoReward")) p.QuestAuto.Add(I(q, "ID"));
        return Ack();
    }

    static IEnumerable<JsonElement> Items(JsonElement b, string name) =>
        b.TryGetProperty(name, out var a) && a.ValueKind == JsonValueKind.Array
            ? a.EnumerateArray().Where(e => e.ValueKind == JsonValueKind.Object).ToList()
            : new List<JsonElement>();

    // ---- dungeons and relics --------------------------------------------------------------------------

    /// <summary>Enters a dungeon with one ticket. Tickets come back one per 1200 s up to 5; the
    /// count the client reports (its own timer runs on game time) is taken when it is higher.</summary>
    object DungeonJoin(Player p, JsonElement b)
    {
        DateTime now = Now();
        int reported = I(b, "dataId");
        if (p.DgJoin < Const.DG_MaxJoin)
        {
            int back = (int)((now - p.DgJoinAt).TotalSeconds / Const.DG_TimeJoin);
            p.DgJoin = Math.Min(Const.DG_MaxJoin, p.DgJoin + back);
        }
        int have = Math.Max(p.DgJoin, Math.Min(reported, Const.DG_MaxJoin));
        if (reported < 1 || have < 1) return Err(7, "no dungeon ticket");
        p.DgJoin = have - 1;
        p.DgJoinAt = now;
        return Ack();
    }

    /// <summary>A cleared dungeon (difficulty at most one past the best) gives DgDiff + 3 boxes of
    /// the type's box; the event version (no reward fields) only records the clear. Replies the boxes.</summary>
    object DungeonClear(Player p, JsonElement b)
    {
        int type = I(b, "Type"), diff = I(b, "DgDiff");
        if (diff < 0 || diff >= Const.DgDiffCount) return Err(6, "bad difficulty");
        bool evDungeon = S(b, "_GameArtfPoint") == "" && BoxNames.All(n => I(b, n) == 0);
        var best = evDungeon ? p.EvDgBest : p.DgBest;
        int cur = best.TryGetValue(type, out int v) ? v : -1;
        if (diff > cur + 1) return Err(6, "difficulty not open");
        if (!evDungeon)
        {
            if (type < 0 || type >= Const.arI_DgRewEBox.Length) return Err(6, "bad dungeon type");
            int box = Const.arI_DgRewEBox[type], count = diff + Const.I_DgRewConst2;
            for (int i = 0; i < 9; i++)
                if (I(b, BoxNames[i]) != (i == box ? count : 0)) return Err(6, "reward boxes do not match");
            p.Boxes[box] += count;
            p.AccumEBox += count;
            var artf = Amount(S(b, "_GameArtfPoint"));
            p.ArtfPoint = (Amount(p.ArtfPoint) + artf).ToString();
        }
        best[type] = Math.Max(cur, diff);
        return Equip(p);
    }

    /// <summary>One more relic slot for 200 dia, up to 15.</summary>
    object BootyBuySlot(Player p, JsonElement b)
    {
        if (p.BootySlot >= Const.MaxBootySlot) return Err(9, "relic slots at maximum");
        if (!p.SpendDia(Const.PRICE_BootySlotAdd)) return Err(7, "not enough dia");
        p.BootySlot++;
        return SlotGoods(p, p.BootySlot);
    }

    /// <summary>Only logged: a relic raised from prevLevel by levelDelta (paid with artifact points).</summary>
    object BootyLvUp(Player p, JsonElement b)
    {
        int id = I(b, "sboId");
        int level = I(b, "prevLevel") + I(b, "levelDelta");
        if (id < 0 || level < 1) return Err(6, "bad relic level");
        if (tables.BootyMaxLevel.TryGetValue(id, out int max) && max > 0 && level > max) return Err(6, "past the relic's max level");
        p.Relics[id] = level;
        LogPoints(p, "bootylvup", b);
        return Ack();
    }

    /// <summary>Sells a held relic for 100 dia (the artifact refund is the client's).</summary>
    object BootySell(Player p, JsonElement b)
    {
        int id = I(b, "sboId");
        if (!p.Relics.ContainsKey(id)) return Err(6, "relic not held");
        if (!p.SpendDia(Const.PRICE_BootySell)) return Err(7, "not enough dia");
        p.Relics.Remove(id);
        LogPoints(p, "bootysell", b);
        return Goods(p);
    }

    /// <summary>A new relic offer for 200 dia (the client rolls the offer).</summary>
    object BootyChangeBuy(Player p, JsonElement b)
    {
        if (!p.SpendDia(Const.PRICE_BootyRefresh)) return Err(7, "not enough dia");
        return Goods(p);
    }

    /// <summary>Only logged: a relic bought with artifact points starts at level 1.</summary>
    object BootyBuy(Player p, JsonElement b)
    {
        int id = I(b, "sboId");
        if (id < 0) return Err(6, "bad relic");
        if (tables.BootyMaxLevel.Count > 0 && !tables.BootyMaxLevel.ContainsKey(id)) return Err(9, "no such relic");
        if (!p.Relics.ContainsKey(id) && p.Relics.Count >= p.BootySlot) return Err(6, "no free relic slot");
        p.Relics[id] = Math.Max(1, p.Relics.TryGetValue(id, out int lv) ? lv : 1);
        LogPoints(p, "bootybuy", b);
        return Ack();
    }

    // ---- mail ---------------------------------------------------------------------------------------

    object MailGoods(Player p, Recv recv) => new { mailDatas = MailList(p), recvGoods = recv.Json(), goods = Goods(p), equipData = Equip(p) };

    /// <summary>The mails to receive.</summary>
    object MailReadAll(Player p, JsonElement b) => MailList(p);

    /// <summary>Receives every mail but the character ones (16, 17).</summary>
    object MailRecvAll(Player p, JsonElement b)
    {
        DateTime now = Now();
        var recv = new Recv();
        foreach (var m in p.Mails.Where(m => !m.Claimed && m.Expired > now && m.Type != 16 && m.Type != 17))
            if (Credit(p, m.Type, m.Sub, m.Count, recv)) m.Claimed = true;
        return MailGoods(p, recv);
    }

    /// <summary>Finds the mail to receive, or the error: 9 no such (or expired) mail, 10 already received.</summary>
    object TakeMail(Player p, int id, out Mail mail)
    {
        mail = p.Mails.FirstOrDefault(m => m.ID == id);
        if (mail == null || mail.Expired <= Now()) return Err(9, "no such mail");
        if (mail.Claimed) return Err(10, "mail already received");
        return null;
    }

    /// <summary>Receives one mail (not a character one).</summary>
    object MailRecv(Player p, JsonElement b)
    {
        var err = TakeMail(p, I(b, "dataId"), out var m);
        if (err != null) return err;
        if (m.Type == 16 || m.Type == 17) return Err(6, "character mail needs a choice");
        var recv = new Recv();
        if (!Credit(p, m.Type, m.Sub, m.Count, recv)) return Err(9, "unknown item type");
        m.Claimed = true;
        return MailGoods(p, recv);
    }

    /// <summary>Receives a character mail with the chosen character: type 16 any character of
    /// base star SubType1 (0 = any), type 17 one of the IDs in ItemSrc1.</summary>
    object MailRecvChar(Player p, JsonElement b, int type)
    {
        var err = TakeMail(p, I(b, "dataId"), out var m);
        if (err != null) return err;
        if (m.Type != type) return Err(6, "not this kind of character mail");
        var ch = FindChar(p, I(b, "dataLv"));
        if (ch == null) return Err(9, "no such character");
        if (type == 16 && m.Sub > 0 && ch.BaseStar != m.Sub) return Err(6, "character of another grade");
        if (type == 17 && !m.Src.Split(',').Select(s => s.Trim()).Contains(ch.ID.ToString())) return Err(6, "character not in the set");
        m.Claimed = true;
        bool isNew = GrantChar(ch);
        return new { charData = CharJson(ch), isNewChar = isNew, mailDatas = MailList(p), recvGoods = new Recv().Json(), goods = Goods(p) };
    }

    // ---- rewards ------------------------------------------------------------------------------------

    object EBoxGoods(Player p) => new { equipData = Equip(p), goods = Goods(p) };

    /// <summary>An achievement's reward at the level the client names (it must be the stored
    /// level, which starts at 1); the level then moves on, or the achievement ends at MaxLevel.</summary>
    object RewAchieve(Player p, JsonElement b)
    {
        int id = I(b, "dataId"), level = I(b, "dataLv");
        if (!tables.Achieve.TryGetValue(id, out var row)) return Err(9, "no such achievement");
        if (p.AchieveDone.Contains(id)) return Err(10, "achievement finished");
        int cur = p.AchieveLevel.TryGetValue(id, out int v) ? v : 1;
        if (level != cur) return Err(10, "achievement level differs");
        Credit(p, row.RewType, row.SubType, row.RewCnt, new Recv());
        if (row.MaxLevel > 0 && cur >= row.MaxLevel) p.AchieveDone.Add(id);
        else p.AchieveLevel[id] = cur + 1;
        return EBoxGoods(p);
    }

    /// <summary>A daily quest's reward, once per server day.</summary>
    object RewDaily(Player p, JsonElement b)
    {
        int id = I(b, "dataId");
        if (!tables.Daily.TryGetValue(id, out var row)) return Err(9, "no such daily quest");
        if (p.DailyDay != Now().Date) { p.DailyClaimed.Clear(); p.DailyDay = Now().Date; }
        if (!p.DailyClaimed.Add(id)) return Err(10, "already received today");
        Credit(p, row.RewType, row.SubType, row.RewCnt, new Recv());
        return EBoxGoods(p);
    }

    /// <summary>A goal's reward, once. The client claims a goal it has reached; the stage best of
    /// the last periodic save may be minutes old, so the claim is not checked against it.</summary>
    object RewGoal(Player p, JsonElement b)
    {
        int id = I(b, "dataId");
        if (!tables.Goals.TryGetValue(id, out var row)) return Err(9, "no such goal");
        if (p.GoalClaimed.Contains(id)) return Err(10, "already received");
        p.GoalClaimed.Add(id);
        Credit(p, row.RewType, row.SubType, row.RewCnt, new Recv());
        return EBoxGoods(p);
    }

    /// <summary>A quest on auto for 5 dia (the price the body names must be that).</summary>
    object QuestAutoDia(Player p, JsonElement b)
    {
        int id = I(b, "dataId");
        if (tables.Quests.Count > 0 && !tables.Quests.Contains(id)) return Err(9, "no such quest");
        if (I(b, "dataLv") != Const.PRICE_QuestAutoDia) return Err(10, "price differs");
        if (p.QuestAuto.Contains(id)) return Err(9, "quest already on auto");
        if (!p.SpendDia(Const.PRICE_QuestAutoDia)) return Err(7, "not enough dia");
        p.QuestAuto.Add(id);
        return Goods(p);
    }

    /// <summary>The client's curio table (JsonCurioData.LocalCurioDatas): type and count per index.</summary>
    static readonly (int type, int count)[] Curio = { (0, 50), (1, 10), (6, 60), (9, 2) };

    /// <summary>A curio reward by table index: dia (type 1) to the wallet, boxes (type 9) as
    /// A-boxes; gold and time boosts are the client's.</summary>
    object CurioRewGet(Player p, JsonElement b)
    {
        int index = I(b, "dataId");
        if (index < 0 || index >= Curio.Length) return Err(9, "no such curio reward");
        Credit(p, Curio[index].type, 0, Curio[index].count, new Recv());
        return EBoxGoods(p);
    }

    /// <summary>Logs an ad outcome.</summary>
    object AdsShow(Player p, JsonElement b)
    {
        if (S(b, "vendor") == "" || S(b, "reward") == "") return Err(6, "incomplete ad log");
        p.Logs.Add(Stamp(Now()) + " ads " + S(b, "vendor") + " " + S(b, "place") + " " + S(b, "reward"));
        if (p.Logs.Count > 200) p.Logs.RemoveAt(0);
        return Ack();
    }
}
