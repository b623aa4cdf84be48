/*
 * These tests check the plug-in's patches against the stubbed Better Armory and ShipSystems
 * stores. The static constructor starts the loader once and keeps its console output, and Capture
 * redirects Console.Out to read what a call logs. Some private hooks of Plugin are also called
 * directly by reflection with hand-made arguments. Weapon ids differ across tests because the stub
 * registries are static and Add overwrites an existing id.
 */
using System;
using System.IO;
using System.Reflection;
using BetterArmory;
using BetterArmoryShopFix;
using Dawn;
using HarmonyLib;
using Xunit;
using Y4NGZShipSystems;

// The patches and the plug-in's log state last for the whole run, and the tests read the console.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class PluginTests
{
    private const BindingFlags Private = BindingFlags.Static | BindingFlags.NonPublic;
    private static readonly string AwakeLog;

    /// <summary>
    /// A static constructor runs once per run, so Awake patches once and each test reads the same
    /// AwakeLog.
    /// </summary>
    static PluginTests()
    {
        AwakeLog = Capture(Loader.Start);
    }

    /// <summary>
    /// The finally restores the real console even when the action throws, so later output is not
    /// swallowed; the exception still propagates.
    /// </summary>
    private static string Capture(Action action)
    {
        TextWriter console = Console.Out;
        var log = new StringWriter();
        Console.SetOut(log);
        try
        {
            action();
        }
        finally
        {
            Console.SetOut(console);
        }
        return log.ToString();
    }

    private static ShopDataProvider Store(params Item[] items)
    {
        return new ShopDataProvider(new Terminal { buyableItemsList = items });
    }

    /// <summary>
    /// This predicate always hides, but its item is not a Better Armory weapon, and the test using
    /// it expects the item to stay offered.
    /// </summary>
    private class HiddenElsewhere : IPurchasePredicate
    {
        public PurchaseResult CanPurchase() => new HiddenPurchaseResult();
    }

    [Fact]
    public void Awake_patches_both_stores()
    {
        Assert.Contains("[Info: BetterArmoryShopFix] Better Armory patched.", AwakeLog);
        Assert.Contains("[Info: BetterArmoryShopFix] ShipSystems store patched.", AwakeLog);
    }

    /// <summary>
    /// Each row breaks one step: the assembly is not loaded, the type is missing, or the hook
    /// method is missing. StartsWith is used because the error line goes on with the exception
    /// text.
    /// </summary>
    [Theory]
    [InlineData("NotLoaded", "ArmoryContentConfig", "RespectShopToggle", "[Info: BetterArmoryShopFix] Target not installed, skipped.")]
    [InlineData("BetterArmory", "Missing", "RespectShopToggle", "[Warning: BetterArmoryShopFix] Target could not be patched (different version?).")]
    [InlineData("BetterArmory", "ArmoryContentConfig", "MissingHook", "[Error: BetterArmoryShopFix] Target could not be patched: ")]
    public void Try_logs_why_a_target_is_not_patched(string assemblyName, string typeName, string hook, string line)
    {
        MethodInfo tryPatch = typeof(Plugin).GetMethod("Try", Private);
        string log = Capture(() => tryPatch.Invoke(null, new object[] { new Harmony("tests"), "Target", assemblyName, typeName, "IsWeaponInShop", hook }));
        Assert.StartsWith(line, log);
    }

    [Fact]
    public void Weapon_switched_off_leaves_the_Better_Armory_shop()
    {
        // The stub's IsWeaponInShop ignores the shop setting and returns true for a sold weapon,
        // so the false here can only come from the patch.
        Assert.False(ArmoryContentConfig.IsWeaponInShop(ArmoryContentConfig.Add("ShopOff", false)));
        Assert.True(ArmoryContentConfig.IsWeaponInShop(ArmoryContentConfig.Add("ShopOn", true)));
    }

    [Fact]
    public void Weapon_not_sold_in_the_shop_stays_out()
    {
        // The setting is on but the weapon is not sold, so the patch must not turn a false answer
        // into true.
        Assert.False(ArmoryContentConfig.IsWeaponInShop(ArmoryContentConfig.Add("NotSold", true, soldInShop: false)));
    }

    [Fact]
    public void Unreadable_shop_setting_keeps_the_answer_and_logs_once()
    {
        MethodInfo hook = typeof(Plugin).GetMethod("RespectShopToggle", Private);
        // Weapon "Any" was never added, so it has no config or item. args[2] is the result passed
        // by reference, which Invoke writes back into the array.
        object[] args = { typeof(PluginTests).GetMethod(nameof(Store), Private), new Weapon { Id = "Any" }, true };
        string log = Capture(() => hook.Invoke(null, args)) + Capture(() => hook.Invoke(null, args));
        Assert.True((bool)args[2]);
        Assert.StartsWith("[Info: BetterArmoryShopFix] Could not read a shop setting: ", log);
        // Both calls together give a single non-empty line, so the failure is logged once, not per
        // call.
        Assert.Single(log.Split(Environment.NewLine, StringSplitOptions.RemoveEmptyEntries));
    }

    [Fact]
    public void Weapon_switched_off_is_not_offered_in_ShipSystems()
    {
        // Unpatched, index 0 is inside the list and would return true; the patch turns it false
        // for the weapon whose setting is off.
        ShopDataProvider store = Store(ArmoryContentConfig.Add("StoreOff", false).Item, ArmoryContentConfig.Add("StoreOn", true).Item);
        Assert.False(store.TryGetItem(0, out _));
        Assert.True(store.TryGetItem(1, out Item item));
        Assert.Equal("StoreOn", item.itemName);
    }

    [Fact]
    public void Hidden_item_is_logged_once()
    {
        ShopDataProvider store = Store(ArmoryContentConfig.Add("LoggedOff", false).Item);
        // Two lookups of the same hidden item give exactly one line.
        string log = Capture(() => store.TryGetItem(0, out _)) + Capture(() => store.TryGetItem(0, out _));
        Assert.Equal("[Info: BetterArmoryShopFix] Hidden from the ShipSystems store: LoggedOff" + Environment.NewLine, log);
    }

    [Fact]
    public void Items_that_Better_Armory_does_not_rule_stay_offered()
    {
        var other = new Item { itemName = "OtherMod" };
        ItemExtensions.Register(other, new HiddenElsewhere());
        ShopDataProvider store = Store(new Item { itemName = "Flashlight" }, other);
        Assert.True(store.TryGetItem(0, out _));
        Assert.True(store.TryGetItem(1, out _));
    }

    [Theory]
    [InlineData(-1)]
    [InlineData(1)]
    public void Index_outside_the_list_leaves_the_answer_without_a_log_line(int index)
    {
        MethodInfo hook = typeof(Plugin).GetMethod("HideFromShipSystems", Private);
        // With one item, -1 and 1 both fall outside the list; the hook is expected to leave the
        // given true result unchanged and log nothing.
        object[] args = { Store(ArmoryContentConfig.Add("Outside" + index, false).Item), index, true };
        Assert.Equal("", Capture(() => hook.Invoke(null, args)));
        Assert.True((bool)args[2]);
    }
}
