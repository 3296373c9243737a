/*
 * Shop screen data source: lists lot IDs per content type, fills lot views, attempts purchases and
 * returns lot data.
 */
using System.Collections.Generic;
using UnityEngine;
namespace Shop
{
    public interface IShopScreenLotsProvider
    {
        IList<string> GetLots(ShopLotsDatabase.LotContentType type);
        void InitLotView(string lotId, string lotName, ShopScreenLotView lotView);
        bool TryBuyLot(string lotId);
        ShopLotsDatabase.ShopLotData GetLotData(string lotId);
    }
}
