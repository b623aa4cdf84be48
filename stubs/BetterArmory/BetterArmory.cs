// Stand-in for the Better Armory add-on, which no registry serves: the weapons it adds, each with
// its shop setting, its game item and the Dawn purchase rule that hides the item while that
// setting is off.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Dawn;

namespace BetterArmory
{
    public class Weapon
    {
        public string Id { get; init; }
        public Item Item { get; init; }
    }

    public class Setting
    {
        public bool Value { get; set; }
    }

    public class ArmoryContentConfig
    {
        private static readonly Dictionary<string, ArmoryContentConfig> Weapons = new Dictionary<string, ArmoryContentConfig>();

        private bool soldInShop;

        public Setting PurchasableInShop { get; } = new Setting();

        // Adds a weapon with its shop setting; a weapon that is not sold in the shop is found
        // elsewhere in the game.
        public static Weapon Add(string id, bool purchasableInShop, bool soldInShop = true)
        {
            var config = new ArmoryContentConfig { soldInShop = soldInShop };
            config.PurchasableInShop.Value = purchasableInShop;
            Weapons[id] = config;
            var weapon = new Weapon { Id = id, Item = new Item { itemName = id } };
            ItemExtensions.Register(weapon.Item, new ShopTogglePredicate(config));
            return weapon;
        }

        public static ArmoryContentConfig ForWeapon(string id)
        {
            return Weapons.GetValueOrDefault(id);
        }

        // Whether the weapon is sold in the shop; its shop setting is not looked at.
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool IsWeaponInShop(Weapon weapon)
        {
            return ForWeapon(weapon.Id)?.soldInShop == true;
        }
    }

    public class ShopTogglePredicate : IPurchasePredicate
    {
        private readonly ArmoryContentConfig config;

        public ShopTogglePredicate(ArmoryContentConfig config)
        {
            this.config = config;
        }

        public PurchaseResult CanPurchase()
        {
            return config.PurchasableInShop.Value ? new SuccessPurchaseResult() : new HiddenPurchaseResult();
        }
    }
}
