// Stand-in for the game's server: the character, gear and kano endpoints.
// Error codes as the client reads them: 6 invalid request, 7 not enough dia (or copies, materials),
// 9 invalid data / no such character, 10 integrity.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;

public sealed partial class GameServer
{
    // ---- characters ----------------------------------------------------------------------------------

    /// <summary>Gives a character: a new one starts at level 1 with its base star (the client's
    /// defaults); one already owned adds a copy (CharCount + 1). Returns whether it was new.</summary>
    static bool GrantChar(CharRec c)
    {
        if (c.Owned)
        {
            c.CharCount++;
            return false;
        }
        c.Level = 1; c.ReinStep = 0; c.CurStar = c.BaseStar; c.CharCount = 0;
        c.PasvLevel = 0; c.ActvLevel = 1; c.KanoLevel = 1; c.SummonGet = true;
        for (int i = 0; i < 5; i++) { c.Abil[i] = i == 4 ? 1 : 0; c.Equip[i] = -1; }
        return true;
    }

    object CharGoods(Player p, CharRec c, bool isNew) => new
    {
        charData = CharJson(c),
        isNewChar = isNew,
        goods = Goods(p),
        serverTime = Stamp(Now()),
    };

    /// <summary>A slot count travels as charData.ID (char/buyslot, dungeon/buyslot).</summary>
    object SlotGoods(Player p, int slots) => new
    {
        charData = CharJson(new CharRec(new CharRow { ID = slots })),
        isNewChar = false,
        goods = Goods(p),
        serverTime = Stamp(Now()),
    };

    CharRec FindChar(Player p, int id) => p.Chars.TryGetValue(id, out var c) ? c : null;
    CharRec OwnedChar(Player p, int id) { var c = FindChar(p, id); return c != null && c.Owned ? c : null; }

    /// <summary>Dia summon (200 dia), N-ticket or S-ticket summon; star by the per-mille tables
    /// (or onlyStar), then a random character of that base star.</summary>
    object CharGacha(Player p, JsonElement b)
    {
        string type = S(b, "type");
        bool isDia = B(b, "isDia");
        int onlyStar = Has(b, "onlyStar") ? I(b, "onlyStar") : -1;
        if (type != "nSummons" && type != "sSummons") return Err(6, "unknown summon type");
        if (onlyStar > 6) return Err(6, "bad onlyStar");
        if (tables.Chars.Count == 0) return Err(9, "no character table");

        if (type == "nSummons" && isDia)
        {
            if (p.GameDia < Const.PRICE_CharGacha) return Err(7, "not enough dia");
        }
        else if (type == "nSummons")
        {
            if (p.NSummons < Const.NSummonsNeed) return Err(7, "no N summon ticket");
        }
        else if (p.SSummons < Const.SSummonsNeed) return Err(7, "no S summon ticket");

        int star = onlyStar;
        if (star < 1)
        {
            int[] rate = type == "sSummons" ? Const.ar_GachaRateS : Const.ar_GachaRateN;
            int roll = rng.Next(1000);
            star = 1;
            for (int i = 0; i < rate.Length; i++) if (roll < rate[i]) { star = i; break; }
        }
        // The nearest base star that has characters (lower first).
        var stars = tables.Chars.Select(c => c.BaseStar).Distinct().ToList();
        int pick = stars.OrderBy(s => Math.Abs(s - star)).ThenBy(s => s).First();
        var pool = tables.Chars.Where(c => c.BaseStar == pick).ToList();
        var row = pool[rng.Next(pool.Count)];

        if (type == "nSummons" && isDia) p.SpendDia(Const.PRICE_CharGacha);
        else if (type == "nSummons") { p.NSummons -= Const.NSummonsNeed; p.UseNSummons += Const.NSummonsNeed; }
        else { p.SSummons -= Const.SSummonsNeed; p.UseSSummons += Const.SSummonsNeed; }

        var ch = p.Chars[row.ID];
        bool isNew = GrantChar(ch);
        return CharGoods(p, ch, isNew);
    }

    /// <summary>Buys a character of today's shop offer at arPRICE_CharDia[BaseStar].</summary>
    object CharBuy(Player p, JsonElement b)
    {
        int id = I(b, "dataId");
        var ch = FindChar(p, id);
        if (ch == null) return Err(9, "no such character");
        int slot = Array.FindIndex(p.ShopChars, x => x == id);
        while (slot >= 0 && p.ShopBought[slot])
        {
            int next = Array.FindIndex(p.ShopChars, slot + 1, x => x == id);
            if (next < 0) break;
            slot = next;
        }
        if (slot < 0) return Err(9, "character not on offer");
        if (p.ShopBought[slot]) return Err(6, "already bought");
        long price = Const.arPRICE_CharDia[Math.Clamp(ch.BaseStar, 0, 6)];
        if (!p.SpendDia(price)) return Err(7, "not enough dia");
        p.ShopBought[slot] = true;
        bool isNew = GrantChar(ch);
        return CharGoods(p, ch, isNew);
    }

    /// <summary>The free (completion) character, once per character.</summary>
    object CharFree(Player p, JsonElement b)
    {
        int id = I(b, "dataId");
        var ch = FindChar(p, id);
        if (ch == null) return Err(9, "no such character");
        if (!p.FreeCharClaimed.Add(id)) return Err(6, "already received");
        bool isNew = GrantChar(ch);
        return CharGoods(p, ch, isNew);
    }

    /// <summary>One more battle slot for (slot − 3) × 400 dia, up to 8.</summary>
    object CharBuySlot(Player p, JsonElement b)
    {
        if (p.BattleSlot >= Const.MaxBattleSlot) return Err(9, "battle slots at maximum");
        long price = Const.PRICE_BattleSlotBase + (p.BattleSlot - 3) * Const.PRICE_BattleSlotAdd;
        if (!p.SpendDia(price)) return Err(7, "not enough dia");
        p.BattleSlot++;
        return SlotGoods(p, p.BattleSlot);
    }

    /// <summary>Only logged: the client paid rein points for levelDelta rein steps.</summary>
    object CharReinUp(Player p, JsonElement b)
    {
        var ch = OwnedChar(p, I(b, "schId"));
        if (ch == null) return Err(9, "no such character");
        long delta = L(b, "levelDelta");
        if (delta < 0) return Err(6, "negative levelDelta");
        ch.ReinStep = Math.Max(L(b, "prevLevel"), 0) + delta;
        LogPoints(p, "reinup", b);
        return Ack();
    }

    /// <summary>Promotion, paid with copies (arW_DupProm[BaseStar][CurStar]); 6 at max star,
    /// 7 without enough copies.</summary>
    object CharStar(Player p, JsonElement b)
    {
        var ch = OwnedChar(p, I(b, "dataId"));
        if (ch == null) return Err(9, "no such character");
        if (ch.CurStar >= 6) return Err(6, "star at maximum");
        int need = Const.arW_DupProm[Math.Clamp(ch.BaseStar, 0, 6)][Math.Clamp(ch.CurStar, 0, 6)];
        if (ch.CharCount < need) return Err(7, "not enough copies");
        ch.CharCount -= need;
        ch.CurStar++;
        ch.PasvLevel = 1;
        ch.ActvLevel = 1;
        return CharGoods(p, ch, false);
    }

    /// <summary>Rein reset for 100 dia; the refund of rein points is the client's.</summary>
    object CharResetRein(Player p, JsonElement b)
    {
        var ch = OwnedChar(p, I(b, "schId"));
        if (ch == null) return Err(9, "no such character");
        long steps = Math.Max(ch.ReinStep, L(b, "prevLevel"));
        if (steps <= 0) return Err(6, "nothing to reset");
        if (!p.SpendDia(Const.PRICE_ResetRein)) return Err(7, "not enough dia");
        ch.ReinStep = 0;
        LogPoints(p, "resetrein", b);
        return Goods(p);
    }

    /// <summary>Only logged: ability subtype (0..3) raised from prevLevel by levelDelta.</summary>
    object CharAbilUp(Player p, JsonElement b)
    {
        var ch = OwnedChar(p, I(b, "schId"));
        if (ch == null) return Err(9, "no such character");
        int sub = I(b, "subtype");
        if (sub < 0 || sub > 3) return Err(6, "bad ability index");
        long level = L(b, "prevLevel") + L(b, "levelDelta");
        if (level < 0 || level > Const.arI_AbilMaxLevel[sub]) return Err(6, "bad ability level");
        ch.Abil[sub] = (int)level;
        LogPoints(p, "abilup", b);
        return Ack();
    }

    /// <summary>Fifth ability +1 for 500 dia, up to level 5 (10 past it).</summary>
    object CharAbil5Up(Player p, JsonElement b)
    {
        var ch = OwnedChar(p, I(b, "dataId"));
        if (ch == null) return Err(9, "no such character");
        if (ch.Abil[4] >= Const.arI_AbilMaxLevel[4]) return Err(10, "ability at maximum");
        if (!p.SpendDia(Const.PRICE_Abil5)) return Err(7, "not enough dia");
        ch.Abil[4]++;
        return Goods(p);
    }

    /// <summary>Abilities 1–4 back to 0 for 100 dia; the refund of rein points is the client's.</summary>
    object CharResetAbil(Player p, JsonElement b)
    {
        var ch = OwnedChar(p, I(b, "schId"));
        if (ch == null) return Err(9, "no such character");
        if (!p.SpendDia(Const.PRICE_ResetAbil)) return Err(7, "not enough dia");
        for (int i = 0; i < 4; i++) ch.Abil[i] = 0;
        LogPoints(p, "resetabil", b);
        return Goods(p);
    }

    /// <summary>Keeps the rein/artifact point amounts a log call reports (the points themselves are
    /// the client's; the amounts may be abbreviated, see Amount).</summary>
    void LogPoints(Player p, string what, JsonElement b)
    {
        string prev = Has(b, "prevReinPoint") ? S(b, "prevReinPoint") : S(b, "prevArtfPoint");
        string delta = Has(b, "reinPointDelta") ? S(b, "reinPointDelta") : S(b, "artfPointDelta");
        var after = Amount(prev) + Amount(delta);
        if (Has(b, "prevReinPoint")) p.ReinPoint = after.ToString(); else p.ArtfPoint = after.ToString();
        p.Logs.Add(Stamp(Now()) + " " + what + " " + b.GetRawText());
        if (p.Logs.Count > 200) p.Logs.RemoveAt(0);
    }

    // ---- gear ----------------------------------------------------------------------------------------

    bool GearExists(int id) => tables.Gears.Count > 0 ? tables.Gears.ContainsKey(id) : id >= 0 && id < 15;

    /// <summary>Puts a held, unequipped piece into a slot; replies the piece that was there
    /// (−1 none) with its new EquipCount and the new piece's EquipCount.</summary>
    object GearSet(Player p, JsonElement b)
    {
        var ch = OwnedChar(p, I(b, "dataId"));
        if (ch == null) return Err(9, "no such character");
        int slot = I(b, "dataLv"), gear = I(b, "dataLv2");
        if (slot < 0 || slot > 4) return Err(6, "bad slot");
        if (!GearExists(gear)) return Err(9, "no such gear");
        if (tables.Gears.TryGetValue(gear, out var row) && row.GType != slot) return Err(6, "gear does not fit the slot");
        var g = p.Gear(gear);
        int prev = ch.Equip[slot];
        if (prev == gear) return new { dataId = prev, dataLv = g.EquipCount, dataLv2 = g.EquipCount };
        if (g.IHave - g.EquipCount <= 0) return Err(6, "no free piece of that gear");
        int prevCount = 0;
        if (prev >= 0)
        {
            var pg = p.Gear(prev);
            pg.EquipCount = Math.Max(0, pg.EquipCount - 1);
            prevCount = pg.EquipCount;
        }
        g.EquipCount++;
        ch.Equip[slot] = gear;
        return new { dataId = prev >= 0 ? prev : -1, dataLv = prevCount, dataLv2 = g.EquipCount };
    }

    /// <summary>Empties a slot; replies the removed piece's new EquipCount.</summary>
    object GearUnset(Player p, JsonElement b)
    {
        var ch = OwnedChar(p, I(b, "dataId"));
        if (ch == null) return Err(9, "no such character");
        int slot = I(b, "dataLv");
        if (slot < 0 || slot > 4) return Err(6, "bad slot");
        int gear = ch.Equip[slot];
        if (gear < 0) return Err(6, "slot is empty");
        var g = p.Gear(gear);
        g.EquipCount = Math.Max(0, g.EquipCount - 1);
        ch.Equip[slot] = -1;
        return new { dataId = gear, dataLv = g.EquipCount, dataLv2 = 0 };
    }

    /// <summary>Three free pieces of the material make one of the target.</summary>
    object GearCompose(Player p, JsonElement b)
    {
        int target = I(b, "dataId"), material = I(b, "dataLv");
        if (!GearExists(target) || !GearExists(material)) return Err(9, "no such gear");
        if (tables.Gears.TryGetValue(target, out var row) && row.MaterialID != material) return Err(6, "not the target's material");
        var m = p.Gear(material);
        if (m.IHave - m.EquipCount < Const.I_ComposeCount) return Err(7, "not enough materials");
        m.IHave -= Const.I_ComposeCount;
        var t = p.Gear(target);
        t.IHave++;
        return new { dataId = t.IHave, dataLv = m.IHave, dataLv2 = 0 };
    }

    /// <summary>Opens the boxes the body names (no more than held); the pieces the client rolled
    /// (one per box) are added to gear IDs 0..14. Replies the boxes left and the pieces held.</summary>
    object GearOpenEBox(Player p, JsonElement b)
    {
        int boxes = 0, pieces = 0;
        var open = new int[9];
        for (int i = 0; i < 9; i++)
        {
            open[i] = I(b, BoxNames[i]);
            if (open[i] < 0) return Err(6, "negative box count");
            if (open[i] > p.Boxes[i]) return Err(9, "more boxes than held");
            boxes += open[i];
        }
        var got = new int[15];
        for (int i = 0; i < 15; i++)
        {
            got[i] = I(b, PieceNames[i]);
            if (got[i] < 0) return Err(6, "negative piece count");
            pieces += got[i];
        }
        if (boxes == 0) return Err(6, "no box to open");
        if (pieces != boxes) return Err(6, "one piece per box");
        // A T/D/H box gives a piece of its row, a part box a piece of its column.
        int[] row = new int[3], col = new int[5];
        for (int i = 0; i < 15; i++) { row[i / 5] += got[i]; col[i % 5] += got[i]; }
        for (int r = 0; r < 3; r++) if (row[r] < open[1 + r]) return Err(6, "pieces do not match the boxes");
        for (int c = 0; c < 5; c++) if (col[c] < open[4 + c]) return Err(6, "pieces do not match the boxes");
        for (int i = 0; i < 9; i++) p.Boxes[i] -= open[i];
        for (int i = 0; i < 15; i++) p.Gear(i).IHave += got[i];
        return Equip(p);
    }

    // ---- kano ----------------------------------------------------------------------------------------

    object KanoGoods(Player p) => new { kanoData = new { arSlot = p.Kano }, goods = Goods(p) };

    /// <summary>Opens the first locked slot for 200 dia.</summary>
    object KanoBuySlot(Player p, JsonElement b)
    {
        int slot = Array.IndexOf(p.Kano, -2);
        if (slot < 0) return Err(9, "all kano slots open");
        if (!p.SpendDia(Const.PRICE_KanoSlot)) return Err(7, "not enough dia");
        p.Kano[slot] = -1;
        return KanoGoods(p);
    }

    /// <summary>Puts an owned 6-star character with rein step ≥ 1000 in the first open slot.</summary>
    object KanoSet(Player p, JsonElement b)
    {
        int id = I(b, "dataId");
        var ch = OwnedChar(p, id);
        if (ch == null) return Err(9, "no such character");
        if (ch.CurStar < 6 || ch.ReinStep < Const.KanoReinStep) return Err(6, "character cannot be kano");
        if (Array.IndexOf(p.Kano, id) >= 0) return Err(6, "already in a slot");
        int slot = Array.IndexOf(p.Kano, -1);
        if (slot < 0) return Err(6, "no open slot");
        p.Kano[slot] = id;
        ch.KanoPlay = true;
        return new { arSlot = p.Kano };
    }

    /// <summary>Takes the character out of a slot for 200 dia; the slots stay packed.</summary>
    object KanoSayo(Player p, JsonElement b)
    {
        int slot = I(b, "dataId");
        if (slot < 0 || slot >= p.Kano.Length) return Err(6, "bad slot");
        if (p.Kano[slot] < 0) return Err(9, "slot holds no character");
        if (!p.SpendDia(Const.PRICE_Sayo)) return Err(7, "not enough dia");
        var ch = FindChar(p, p.Kano[slot]);
        if (ch != null) ch.SayoPlay = true;
        var chars = p.Kano.Where((v, i) => v >= 0 && i != slot).ToList();
        int open = p.Kano.Count(v => v == -1) + 1, locked = p.Kano.Count(v => v == -2);
        var packed = chars.Concat(Enumerable.Repeat(-1, open)).Concat(Enumerable.Repeat(-2, locked)).ToArray();
        Array.Copy(packed, p.Kano, p.Kano.Length);
        return KanoGoods(p);
    }
}
