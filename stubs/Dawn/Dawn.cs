// Stand-in for the Dawn content library, which no registry serves: the shop info that a content
// add-on registers for an item, down to the purchase predicate that says whether it may be bought.
using System.Collections.Generic;

namespace Dawn
{
    public abstract class PurchaseResult
    {
    }

    public class HiddenPurchaseResult : PurchaseResult
    {
    }

    public class SuccessPurchaseResult : PurchaseResult
    {
    }

    public interface IPurchasePredicate
    {
        PurchaseResult CanPurchase();
    }

    public class DawnPurchaseInfo
    {
        public IPurchasePredicate PurchasePredicate { get; init; }
    }

    public class DawnShopInfo
    {
        public DawnPurchaseInfo DawnPurchaseInfo { get; init; }
    }

    public class DawnItemInfo
    {
        public DawnShopInfo ShopInfo { get; init; }
    }

    public static class ItemExtensions
    {
        private static readonly Dictionary<Item, DawnItemInfo> Registered = new Dictionary<Item, DawnItemInfo>();

        // Registers an item as sold in the shop under the given purchase predicate.
        public static void Register(Item item, IPurchasePredicate predicate)
        {
            Registered[item] = new DawnItemInfo { ShopInfo = new DawnShopInfo { DawnPurchaseInfo = new DawnPurchaseInfo { PurchasePredicate = predicate } } };
        }

        // The info registered for the item, or null when nobody registered it.
        public static DawnItemInfo GetDawnInfo(this Item item)
        {
            return Registered.GetValueOrDefault(item);
        }
    }
}
