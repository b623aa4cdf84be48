// The start: does the loader's part for the plug-in, then asks both stores about the weapons and
// game items named in the arguments, for example: Shovel=on Knife=off Flashlight
using System;
using System.Collections.Generic;
using System.Reflection;
using BetterArmory;
using BetterArmoryShopFix;
using Y4NGZShipSystems;

public static class Loader
{
    // Loads the add-ons that the plug-in depends on, creates the plug-in and calls its Awake by
    // name, as the loader and Unity do.
    public static void Start()
    {
        Assembly.Load("BetterArmory");
        Assembly.Load("Y4NGZShipSystems");
        typeof(Plugin).GetMethod("Awake", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(new Plugin(), null);
    }

    public static void Main(string[] args)
    {
        Start();
        var items = new List<Item>();
        foreach (string arg in args)
        {
            // NAME=on or NAME=off is a Better Armory weapon with its shop setting; a bare NAME is
            // an item of the game.
            string[] parts = arg.Split('=');
            if (parts.Length == 1)
            {
                items.Add(new Item { itemName = arg });
                continue;
            }
            Weapon weapon = ArmoryContentConfig.Add(parts[0], parts[1] == "on");
            items.Add(weapon.Item);
            Console.WriteLine("Better Armory shop, " + weapon.Id + ": " + (ArmoryContentConfig.IsWeaponInShop(weapon) ? "offered" : "not offered"));
        }
        var store = new ShopDataProvider(new Terminal { buyableItemsList = items.ToArray() });
        Console.WriteLine("ShipSystems store:");
        for (int i = 0; i < items.Count; i++)
        {
            Console.WriteLine("  " + i + ": " + (store.TryGetItem(i, out Item item) ? item.itemName : "none"));
        }
    }
}
