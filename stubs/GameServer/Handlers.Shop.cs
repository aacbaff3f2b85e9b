// Stand-in for the game's server: the shop (ShopMgr). A diamond or ad entry is bought through
// shop/buy; a cash entry the store was paid for is confirmed through shop/confirm. Error codes as
// the client reads them: 6 invalid request, 7 not enough dia, 9 no such entry, 10 past the entry's
// buy limit or before its rebuy time.
using System.Text.Json;

public sealed partial class GameServer
{
    /// <summary>A diamond entry (BuyType 1), charged its price, or an ad entry (2) once the ad was
    /// watched; body jIdLvBody{dataId: the ShopData ID}.</summary>
    object ShopBuy(Player p, JsonElement b)
    {
        var err = TakeShop(p, I(b, "dataId"), out var row);
        if (err != null) return err;
        if (row.BuyType != 1 && row.BuyType != 2) return Err(6, "not a diamond or ad entry");
        if (row.BuyType == 1 && !p.SpendDia(row.Price)) return Err(7, "not enough dia");
        return ShopGive(p, row);
    }

    /// <summary>A cash entry (BuyType 4) the store was paid for; body jShopConfirmBody{dataId, logId,
    /// store, payload, sign}.</summary>
    object ShopConfirm(Player p, JsonElement b)
    {
        var err = TakeShop(p, I(b, "dataId"), out var row);
        if (err != null) return err;
        if (row.BuyType != 4) return Err(6, "not a cash entry");
        return ShopGive(p, row);
    }

    /// <summary>Finds the entry, or the error: 9 no such entry, 10 bought BuyMulti times already or
    /// bought less than ReBuyTime seconds ago.</summary>
    object TakeShop(Player p, int id, out ShopRow row)
    {
        if (!tables.Shop.TryGetValue(id, out row)) return Err(9, "no such shop entry");
        if (row.BuyMulti > 0 && p.ShopBuys.TryGetValue(id, out int n) && n >= row.BuyMulti) return Err(10, "bought as often as the entry allows");
        if (p.ShopBuyAt.TryGetValue(id, out var at) && (Now() - at).TotalSeconds < row.ReBuyTime) return Err(10, "rebuy time not passed");
        return null;
    }

    /// <summary>Counts the purchase and credits what is the server's (dia, promotion points, summon
    /// tickets, equipment boxes; the rest is the client's). Replies JsonShopBuyData.</summary>
    object ShopGive(Player p, ShopRow row)
    {
        p.ShopBuys[row.ID] = (p.ShopBuys.TryGetValue(row.ID, out int n) ? n : 0) + 1;
        p.ShopBuyAt[row.ID] = Now();
        var recv = new Recv();
        Credit(p, row.ItemType, row.SubType, row.ItemCount1, recv);
        return new { logId = p.NextShopLogId++, recvGoods = recv.Json(), goods = Goods(p), equipData = Equip(p) };
    }
}
