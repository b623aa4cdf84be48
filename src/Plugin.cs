/*
 * Patches two store checks at startup so weapons switched off in Better Armory stay out of both
 * stores. Awake hands each target to Try, which finds the assembly, type and method by name and
 * adds a postfix. Both postfixes only turn a true answer into false, and read the other add-ons'
 * objects by name through Get. Problems inside them go through ReportOnce, so a failure that
 * repeats on every call logs one line per distinct message.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using BepInEx;
using BepInEx.Logging;
using HarmonyLib;

namespace BetterArmoryShopFix
{
    // Makes the shop settings of Better Armory count in the ShipSystems store.
    [BepInPlugin("local.betterarmory.shopfix", "BetterArmoryShopFix", "1.2.0")]
    [BepInDependency("com.y4ngz.betterarmory")]
    [BepInDependency("com.y4ngz.company.shipsystems", BepInDependency.DependencyFlags.SoftDependency)]
    public class Plugin : BaseUnityPlugin
    {
        /// <summary>
        /// Set in Awake before any patch is made, so the postfixes can always log through it.
        /// </summary>
        internal static ManualLogSource Log;
        /// <summary>
        /// DeclaredOnly limits each lookup to members declared on that exact type, which is why Get
        /// walks the base types itself.
        /// </summary>
        private const BindingFlags Any = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        private void Awake()
        {
            Log = Logger;
            var harmony = new Harmony("local.betterarmory.shopfix");
            // Each call catches its own failures, so a broken first target does not stop the
            // second.
            Try(harmony, "Better Armory", "BetterArmory", "ArmoryContentConfig", "IsWeaponInShop", "RespectShopToggle");
            Try(harmony, "ShipSystems store", "Y4NGZShipSystems", "ShopDataProvider", "TryGetItem", "HideFromShipSystems");
        }

        private static void Try(Harmony harmony, string label, string assemblyName, string typeName, string method, string hook)
        {
            try
            {
                // Only the first loaded assembly with the exact name is searched. Inside it, the
                // first type with that simple name and a matching method gets the postfix, and the
                // search stops.
                foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
                {
                    if (assembly.GetName().Name != assemblyName)
                    {
                        continue;
                    }
                    foreach (Type type in AccessTools.GetTypesFromAssembly(assembly))
                    {
                        if (type.Name != typeName)
                        {
                            continue;
                        }
                        MethodInfo original = type.GetMethod(method, Any);
                        if (original == null)
                        {
                            continue;
                        }
                        harmony.Patch(original, postfix: new HarmonyMethod(typeof(Plugin).GetMethod(hook, Any)));
                        Log.LogInfo(label + " patched.");
                        return;
                    }
                    Log.LogWarning(label + " could not be patched (different version?).");
                    return;
                }
                Log.LogInfo(label + " not installed, skipped.");
            }
            catch (Exception ex)
            {
                Log.LogError(label + " could not be patched: " + ex);
            }
        }

        // Reads a value from an object, whether it is a field or a property.
        private static object Get(object target, string name)
        {
            if (target == null) return null;
            for (Type type = target.GetType(); type != null; type = type.BaseType)
            {
                // At each level a property wins over a field, and a nearer type wins over its
                // base. Example: a field Id on the object's own class is read before a property Id
                // on its base.
                PropertyInfo property = type.GetProperty(name, Any);
                if (property != null) return property.GetValue(target, null);
                FieldInfo field = type.GetField(name, Any);
                if (field != null) return field.GetValue(target);
            }
            return null;
        }

        // The store asks whether a weapon is in the shop. If the weapon's
        // shop setting is switched off, it is not.
        private static void RespectShopToggle(MethodBase __originalMethod, object __0, ref bool __result)
        {
            // Only a weapon already in the shop is checked, so this hook can hide weapons but
            // never reveal one.
            if (!__result)
            {
                return;
            }
            try
            {
                MethodInfo forWeapon = __originalMethod.DeclaringType.GetMethod("ForWeapon", Any);
                // ForWeapon is looked up on the patched method's own type and called statically
                // with the Id read from the first argument.
                object entry = forWeapon.Invoke(null, new object[] { Get(__0, "Id") });
                object wanted = Get(Get(entry, "PurchasableInShop"), "Value");
                // A missing entry or a value that is not a bool leaves the answer true.
                if (wanted is bool && !(bool)wanted)
                {
                    __result = false; // the user switched it off in the shop
                }
            }
            catch (Exception ex)
            {
                ReportOnce("Could not read a shop setting: " + ex.Message);
            }
        }

        // The final answer for one store entry. If Better Armory has the entry
        // under its shop rule, that rule has the last word. Other mods and the
        // game are not touched.
        private static void HideFromShipSystems(object __instance, int __0, ref bool __result)
        {
            if (!__result)
            {
                return;
            }
            try
            {
                // The first argument is an index into the terminal's item array. A null array or
                // an index outside 0 to Length minus 1 leaves the answer alone.
                Array items = (Array)Get(Get(__instance, "_terminal"), "buyableItemsList");
                if (items == null || __0 < 0 || __0 >= items.Length)
                {
                    return;
                }
                object item = items.GetValue(__0);
                if (!IsHiddenByBetterArmory(item))
                {
                    return;
                }
                __result = false;
                // The item name is part of the text, so each hidden item is logged once, not on
                // every query.
                ReportOnce("Hidden from the ShipSystems store: " + Get(item, "itemName"));
            }
            catch (Exception ex)
            {
                ReportOnce("Could not filter the ShipSystems store: " + ex.Message);
            }
        }

        private static bool IsHiddenByBetterArmory(object item)
        {
            // If the type is not found, the call on null throws, and the caller's catch reports it
            // once.
            Type itemExtensionsType = AccessTools.TypeByName("Dawn.ItemExtensions");
            object dawnInfo = itemExtensionsType.GetMethod("GetDawnInfo", Any).Invoke(null, new object[] { item });
            // A null at any step gives null, since Get returns null for a null target.
            object predicate = Get(Get(Get(dawnInfo, "ShopInfo"), "DawnPurchaseInfo"), "PurchasePredicate");
            if (predicate == null || predicate.GetType().Assembly.GetName().Name != "BetterArmory")
            {
                return false; // an entry from another mod, leave it to its shop setting
            }
            object result = predicate.GetType().GetMethod("CanPurchase", Any).Invoke(predicate, null);
            // The result is matched by type name, so any other result, including null, counts as
            // shown.
            return result != null && result.GetType().Name == "HiddenPurchaseResult";
        }

        private static readonly HashSet<string> Reported = new HashSet<string>();
        private static void ReportOnce(string message)
        {
            // Add returns false for text already stored, so exact repeats are dropped.
            if (Reported.Add(message))
            {
                Log.LogInfo(message);
            }
        }
    }
}
