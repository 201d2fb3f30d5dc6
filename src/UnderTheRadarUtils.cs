/*
 * Builds icon tables from lists of category names, then gives game objects radar pins with an icon
 * taken from those tables. Each LoadMaster method maps a category name to an item prefab name,
 * either through a switch of overrides or unchanged. It fetches that prefab from the ObjectDB and
 * stores its first icon under the category name. The Load*Icons resolvers then try each master key
 * as a case-insensitive regex against an object's name and cache the first hit's sprite under that
 * full name; the AddItemPin methods call them and add a RadarPinComponent when an icon is cached.
 * Pickables skip the master table and read the icon from the prefab found under a normalized item
 * name, so the other three master tables must be filled before their pins can resolve.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;
using System.Linq;

namespace WeldaVia.Under_The_Radar;

/// General methods
internal class UnderTheRadarUtils : MonoBehaviour
{
    /// <summary>
    /// Each category has a master table keyed by category name, filled by its LoadMaster method,
    /// and a cache keyed by object name, filled lazily; all are static and shared by every caller,
    /// and rebuilding a master table does not empty its cache.
    /// </summary>
    private static readonly IDictionary<string, Sprite> masterLocIcons = new Dictionary<string, Sprite>();
    private static readonly IDictionary<string, Sprite> locIcons = new Dictionary<string, Sprite>();
    private static readonly IDictionary<string, Sprite> masterPickIcons = new Dictionary<string, Sprite>();
    private static readonly IDictionary<string, Sprite> pickIcons = new Dictionary<string, Sprite>();
    private static readonly IDictionary<string, Sprite> masterOreIcons = new Dictionary<string, Sprite>();
    private static readonly IDictionary<string, Sprite> oreIcons = new Dictionary<string, Sprite>();
    private static readonly IDictionary<string, Sprite> masterCritterIcons = new Dictionary<string, Sprite>();
    private static readonly IDictionary<string, Sprite> critterIcons = new Dictionary<string, Sprite>();


    /// Wild Searches for results in a textual string.
    public static string WildSearch(string lookin, string lookfor)
    {
        // lookfor is a regex pattern, not a literal, so metacharacters in a key change what it
        // matches; a plain key such as "Troll" matches any name containing it in any case, and for
        // "troll_cave01" the result is "troll", the text taken from lookin.
        var rx = new Regex(lookfor, RegexOptions.IgnoreCase);
        var match = rx.Match(lookin);
        if (match.Success)
            return match.Value;
        // The empty string is the no-match signal that every caller tests for.
        return "";
    }

    internal static void LoadMasterLocIcons(String[] Locations, bool udrDebug, ObjectDB objectDB)
    {
        // Clearing first lets the method rebuild the table on a later call; within one call, a
        // name listed twice whose icon resolves makes Dictionary.Add throw.
        masterLocIcons.Clear();
        foreach (var locName in Locations)
        {
            // Names not handled by the switch are used unchanged as the item prefab name.
            var locIcon = locName;

            // Over-ride necessary location icons with game-world suitable items
            switch (locName)
            {
                case "SunkenCrypt": locIcon = "IronScrap"; break;
                case "Crypt": locIcon = "SurtlingCore"; break;
                case "MountainCave": locIcon = "Crystal"; break;
                case "Vendor": locIcon = "HelmetYule"; break;
                case "MudPile": locIcon = "IronScrap"; break;
                case "TrollCave": locIcon = "TrophyFrostTroll"; break;
                case "Hut": locIcon = "ShieldWoodTower"; break;
                case "Cabin": locIcon = "ShieldWoodTower"; break;
                case "House": locIcon = "ShieldWoodTower"; break;
                case "Village": locIcon = "ShieldIronBuckler"; break;
                case "Tower": locIcon = "ShieldBoneTower"; break;
                case "Ruin": locIcon = "ShieldBoneTower"; break;
                case "Dolmen": locIcon = "ShieldBlackmetalTower"; break;
                case "Ship": locIcon = "ShieldKnight"; break;
                case "Grave": locIcon = "ShieldBoneTower"; break;
                case "Well": locIcon = "ShieldBoneTower"; break;
                case "FireHole": locIcon = "FireworksRocket_Red"; break;
                case "DrakeNest": locIcon = "DragonEgg"; break;
                case "TarPit": locIcon = "Tar"; break;
                case "Spawner": locIcon = "StaminaUpgrade_Wraith"; break;
                case "Camp": locIcon = "TrophyGoblinBrute"; break;
                case "Rune": locIcon = "FlametalOre"; break;
                case "Henge": locIcon = "ShieldBlackmetal"; break;
                case "Eikthyr": locIcon = "TrophyEikthyr"; break;
                case "GDKing": locIcon = "TrophyTheElder"; break;
                case "Bonemass": locIcon = "TrophyBonemass"; break;
                case "GoblinKing": locIcon = "TrophyGoblinKing"; break;
                case "DragonQueen": locIcon = "TrophyDragonQueen"; break;
                case "SeekerQueen": locIcon = "TrophySeekerQueen"; break;
                case "InfestedTree": locIcon = "Guck"; break;
                case "RoadPost": locIcon = "ShieldCarapace"; break;
                case "Excavation": locIcon = "ShieldCarapaceBuckler"; break;
                case "LightHouse": locIcon = "ShieldBlackmetalTower"; break;
                case "Fortress": locIcon = "ShieldSerpentscale"; break;
                case "DvergrTown": locIcon = "ShieldSilver"; break;
                case "DvergrBoss": locIcon = "Lantern"; break;
                case "altar_crystal": locIcon = "DvergrKeyFragment"; break;
                case "YggdrasilRoot": locIcon = "Sap"; break;
                case "SapCollector": locIcon = "Acorn"; break;
                case "Knarr": locIcon = "Coins"; break;
            }

            // Item prefabs are looked up by the stable hash of the icon name; a name with no
            // prefab is skipped, so that location gets no master entry and no object can ever
            // match it.
            var locItemPrefab = objectDB.GetItemPrefab(locIcon.GetStableHashCode());

            if (locItemPrefab != null)
            {
                var locSprite = locItemPrefab.GetComponent<ItemDrop>().m_itemData.m_shared.m_icons.FirstOrDefault();
                // Only locations whose item has at least one icon are stored; the ore, critter and
                // pickable loaders store whatever FirstOrDefault returns.
                if (locSprite != null)
                {
                    if (udrDebug)
                    {
                        var itemNameOutput = locName.PadRight(15);
                        Debug.LogWarning($"MLL Locations List Name = {itemNameOutput} Icon Used = {locSprite.name} ");
                    }
                    // The key is the location name, not the icon name, so LoadLocIcons matches
                    // object names against names such as "Crypt" or "TrollCave".
                    masterLocIcons.Add(locName, locSprite);
                }
            }
        }
    }

    internal static void LoadMasterOreIcons(String[] Ores, bool udrDebug, ObjectDB objectDB)
    {
        masterOreIcons.Clear();
        foreach (var oreName in Ores)
        {
            // Same pattern as locations: ore names map to ore items, and unlisted names are used
            // as item names directly.
            var oreIcon = oreName;

            // Over-ride necessary ore icons with game-world suitable items
            switch (oreName)
            {
                case "Copper": oreIcon = "CopperOre"; break;
                case "Tin": oreIcon = "TinOre"; break;
                case "Iron": oreIcon = "IronOre"; break;
                case "Obsidian": oreIcon = "Obsidian"; break;
                case "Silver": oreIcon = "SilverOre"; break;
                case "Sword": oreIcon = "SwordIronFire"; break;
                case "YggdrasilRoot": oreIcon = "Sap"; break;
                case "Giant_Helmet": oreIcon = "HelmetMidsummerCrown"; break;
                case "Giant_Ribs": oreIcon = "BoneFragments"; break;
                case "Giant_Brain": oreIcon = "TrophySkeleton"; break;
                case "Giant_Skull": oreIcon = "Softtissue"; break;
            }

            var oreItemPrefab = objectDB.GetItemPrefab(oreIcon.GetStableHashCode());

            // A missing prefab or a prefab without an ItemDrop skips the name without logging.
            if (oreItemPrefab == null) continue;

            var oreItemDrop = oreItemPrefab.GetComponent<ItemDrop>();

            if (oreItemDrop == null) continue;

            if (udrDebug)
            {
                var itemNameOutput = oreName.PadRight(15);
                // The debug line prints the chosen item name rather than the sprite's name.
                Debug.LogWarning($"MOL Ore List Name = {itemNameOutput} Icon Used = {oreIcon} ");
            }
            masterOreIcons.Add(oreName, oreItemDrop.m_itemData.m_shared.m_icons.FirstOrDefault());
        }
    }

    internal static void LoadMasterCritterIcons(String[] Critters, bool udrDebug, ObjectDB objectDB)
    {
        masterCritterIcons.Clear();
        foreach (var critterName in Critters)
        {
            // Critter names map mostly to trophies; unlisted names are used as item names
            // directly.
            var critterIcon = critterName;

            // Over-ride necessary critter icons with game-world suitable items
            switch (critterName)
            {
                case "Serpent" : critterIcon = "TrophySerpent";break;	
                case "Leviathan" : critterIcon = "Chitin";break;
                case "Fish" : critterIcon = "FishRaw";break;
                case "Beehive" : critterIcon = "QueenBee";break;
                case "Golem" : critterIcon = "TrophySGolem";break;
                case "Troll" : critterIcon = "TrollHide";break;
                case "Wraith" : critterIcon = "TrophyWraith";break;
                case "Abomination" : critterIcon = "HelmetRoot";break;
                case "Fenring" : critterIcon = "TrophyFenring";break;
                case "Boar" : critterIcon = "TrophyBoar";break;
                case "Deer" : critterIcon = "TrophyDeer";break;
                case "Neck" : critterIcon = "TrophyNeck";break;
                case "Wolf" : critterIcon = "TrophyWolf";break;
                case "Hatchling" : critterIcon = "TrophyHatchling";break;
                case "Deathsquito" : critterIcon = "TrophyDeathsquito";break;
                case "Lox" : critterIcon = "TrophyLox";break;
                // The three blob keys share one icon, but since "BlobElite" contains "Blob", an
                // object named with it matches whichever of the two keys the resolver reaches
                // first; "Fish", "Crypt" and "SunkenCrypt" overlap the same way.
                case "BlobTar" : critterIcon = "TrophyBlob";break;
                case "Blob" : critterIcon = "TrophyBlob";break;
                case "BlobElite" : critterIcon = "TrophyBlob";break;
                case "Leech" : critterIcon = "TrophyLeech";break;
                case "Draugr" : critterIcon = "TrophyDraugr";break;
                case "Surtling" : critterIcon = "TrophySurtling";break;
                case "Chicken" : critterIcon = "ChickenEgg";break;
                case "Hare" : critterIcon = "TrophyHare";break;
                case "Gjall" : critterIcon = "TrophyGjall";break;
                case "Seeker" : critterIcon = "TrophySeekerBrute";break;
                case "Tick" : critterIcon = "TrophyTick";break;
                case "Dvergr" : critterIcon = "StaffShield";break;
            }

            var critterItemPrefab = objectDB.GetItemPrefab(critterIcon.GetStableHashCode());

            if (critterItemPrefab == null) continue;

            var critterItemDrop = critterItemPrefab.GetComponent<ItemDrop>();

            if (critterItemDrop == null) continue;

            if (udrDebug)
            {
                var itemNameOutput = critterName.PadRight(15);
                Debug.LogWarning($"MCL Critter List Name = {itemNameOutput} Icon Used = {critterIcon} ");
            }
            masterCritterIcons.Add(critterName, critterItemDrop.m_itemData.m_shared.m_icons.FirstOrDefault());
        }
    }

    internal static void LoadMasterPickIcons(String[] Pickables, bool udrDebug, ObjectDB objectDB)
    {
        masterPickIcons.Clear();
        foreach (var pickableName in Pickables)
        {
            // Pickable names get no override and must already be item prefab names.
            var pickableItemPrefab = objectDB.GetItemPrefab(pickableName.GetStableHashCode());

            if (pickableItemPrefab == null) continue;

            var pickableItemDrop = pickableItemPrefab.GetComponent<ItemDrop>();

            if (pickableItemDrop == null) continue;

            if (udrDebug)
            {
                var itemNameOutput = pickableName.PadRight(15);
                Debug.LogWarning($"MPL Pickable Name = {itemNameOutput} Icon Used = {pickableItemDrop.name} ");
            }
            masterPickIcons.Add(pickableName, pickableItemDrop.m_itemData.m_shared.m_icons.FirstOrDefault());
        }
    }

    internal static void LoadPickIcons(bool udrDebug, string itemName, ItemDrop itemDrop)
    {
        // The first call for a name wins; later calls with a different ItemDrop for the same name
        // change nothing.
        if (!pickIcons.ContainsKey(itemName))
        {
            if (udrDebug)
            {
                var itemNameOutput = itemName.PadRight(15);
                Debug.LogWarning($"Load Pickable Icons - { itemNameOutput }  { itemDrop.name } ");
            }
            pickIcons.Add(itemName, itemDrop.m_itemData.m_shared.m_icons.FirstOrDefault());
        }
    }

    internal static void LoadLocIcons(bool udrDebug, string itemName)
    {
        if (!locIcons.ContainsKey(itemName))
        {
            // Keys are tried in the order the dictionary enumerates them, and the first whose
            // pattern occurs in itemName decides the icon.
            foreach (var locationName in masterLocIcons.Keys)
            {
                var locationMatch = WildSearch(itemName, locationName);
                // This check depends only on itemName, so it gives the same result on every pass
                // of the loop.
                var sunkenCryptMatch = WildSearch(itemName, "SunkenCrypt");
                if (locationMatch != "")
                {
                    // Example: "SunkenCrypt4" contains "Crypt", so this empty branch skips the
                    // Crypt key and the loop goes on until the SunkenCrypt key matches. The test
                    // compares the matched text case-sensitively, so a name spelt "sunkencrypt" is
                    // not excluded.
                    if (locationName == "Crypt" && sunkenCryptMatch == "SunkenCrypt")
                    {
                    }
                    else
                    {
                        if(udrDebug)
                        {
                            var itemNameOutput = itemName.PadRight(15);
                            Debug.LogWarning($"Load New Location Icons - { itemNameOutput } { locationName } ");
                        }
                        // Returning stops at the first hit; if no key matches, nothing is cached
                        // and the next call repeats the whole search.
                        locIcons.Add(itemName, masterLocIcons[locationName]);
                        return;
                    }
                }
            }
        }
    }

    internal static void LoadCritterIcons(bool udrDebug, string itemName)
    {
        if (!critterIcons.ContainsKey(itemName))
        {
            foreach (var critterName in masterCritterIcons.Keys)
            {
                // Critter keys are substring patterns, so e.g. "Wolf" also matches any longer name
                // containing it.
                var critterMatch = WildSearch(itemName, critterName);

                if (critterMatch != "")
                {
                    // exception to show fish types
                    if(itemName.ToLower().Contains("fish")) {
                        // Any critter hit on a name containing "fish" in any case lands here;
                        // instead of the master sprite, the icon of the object's own prefab is
                        // used, e.g. "Fish2(Clone)" is looked up as "Fish2".
                        var prefabName = itemName.Replace("(Clone)",""); // remove (Clone)
                        // This uses the global ObjectDB instance and the string overload, not the
                        // hash lookup used by the master loaders.
                        var fishPrefab = ObjectDB.instance.GetItemPrefab(prefabName);
                        // A missing prefab or ItemDrop returns without caching and without falling
                        // back to the master "Fish" icon, so that object gets no pin.
                        if(fishPrefab == null) return;

                        var prefabItemDrop = fishPrefab.GetComponent<ItemDrop>();
                        if(prefabItemDrop == null) return;
                        if(udrDebug)
                        {
                            var itemNameOutput = itemName.PadRight(15);
                            Debug.LogWarning($"Load Critter Icons - {itemNameOutput}  { prefabItemDrop.m_itemData.m_shared.m_icons.FirstOrDefault() } ");
                        }
                        // The cache key keeps "(Clone)" because it is the unmodified object name
                        // that AddItemPinCritter later looks up.
                        critterIcons.Add(itemName, prefabItemDrop.m_itemData.m_shared.m_icons.FirstOrDefault());
                        return;
                    }

                    // just list the critter
                    if(udrDebug)
                    {
                        var itemNameOutput = itemName.PadRight(15);    
                        Debug.LogWarning($"Load Critter Icons - { itemNameOutput }  { critterName } ");
                    }
                    // All other critters share the master sprite of the matched key.
                    critterIcons.Add(itemName, masterCritterIcons[critterName]);
                    return;
                }
            }
        }
    }

    internal static void LoadOreIcons(bool udrDebug, string itemName)
    {
        if (!oreIcons.ContainsKey(itemName))
        {
            foreach (var oreName in masterOreIcons.Keys)
            {
                // Short keys match inside longer words, e.g. "Tin" occurs in any name containing
                // those letters in any case.
                var oreMatch = WildSearch(itemName, oreName);
                if (oreMatch != "")
                {
                    if(udrDebug)
                    {
                        var itemNameOutput = itemName.PadRight(15);
                        Debug.LogWarning($"Load Ore Icons - { itemNameOutput }  { oreName } ");
                    }
                    // Cached under the full object name; unmatched names stay uncached and are
                    // searched again on the next call.
                    oreIcons.Add(itemName, masterOreIcons[oreName]);
                    return;
                }
            }
        }
    }

    /// Adds an ItemPin Pickable Item
    internal static void AddItemPinPickables(bool pinText, bool udrDebug, float Radius, float IconSize, GameObject gameObject, ItemDrop itemDrop)
    {
        if (itemDrop == null) return;

        var itemName = itemDrop.name;
        // Substring checks collapse variant names onto one item name, e.g. "Pickable_Carrot"
        // becomes "Carrot"; no replacement contains a later word, so the first matching check
        // decides.
        if (itemName.Contains("Blueberry")) itemName = "Blueberries";
        if (itemName.Contains("Totem")) itemName = "GoblinTotem";
        if (itemName.Contains("Carrot")) itemName = "Carrot";
        if (itemName.Contains("Onion")) itemName = "Onion";
        if (itemName.Contains("Turnip")) itemName = "Turnip";

        // The normalized name is looked up by string in the global ObjectDB, and the ?. keeps a
        // missing prefab from throwing before the null check.
        var prefabItemDrop = ObjectDB.instance.GetItemPrefab(itemName)?.GetComponent<ItemDrop>();
        // An item that the ObjectDB doesn't hold, or that has no ItemDrop, gets no pin.
        if (prefabItemDrop == null) return;
        // The cache is keyed by the normalized name, so every Carrot variant shares one entry and
        // one icon.
        LoadPickIcons(udrDebug, itemName, prefabItemDrop);
        if (!pickIcons.ContainsKey(itemName)) return;

        // The pin label is the normalized name, not the object's own name.
        gameObject.AddComponent<RadarPinComponent>().Create(pinText, itemName, Radius, IconSize, pickIcons[itemName]);
    }

    /// Adds an ItemPin Location
    internal static void AddItemPinLocation(bool pinText, bool udrDebug, float Radius, float IconSize, GameObject gameObject)
    {
        // Location, critter and ore pins are keyed by the game object's own name, so objects with
        // the same name share one cache entry and resolve only once.
        var itemName = gameObject.name;
        LoadLocIcons(udrDebug, itemName);
        if (!locIcons.ContainsKey(itemName)) return;

        gameObject.AddComponent<RadarPinComponent>().Create(pinText, itemName, Radius, IconSize, locIcons[itemName]);
    }

    /// Adds an ItemPin Critter
    internal static void AddItemPinCritter(bool pinText, bool udrDebug, float Radius, float IconSize, GameObject gameObject)
    {
        // Resolution runs through LoadCritterIcons, including its fish branch, before the cache is
        // checked.
        var itemName = gameObject.name;
        LoadCritterIcons(udrDebug, itemName);
        if (!critterIcons.ContainsKey(itemName)) return;

        gameObject.AddComponent<RadarPinComponent>().Create(pinText, itemName, Radius, IconSize, critterIcons[itemName]);
    }

    /// Adds an ItemPin Ore
    internal static void AddItemPinOre(bool pinText, bool udrDebug, float Radius, float IconSize, GameObject gameObject)
    {
        // An ore object whose name matches no master ore key gets no pin.
        var itemName = gameObject.name;
        LoadOreIcons(udrDebug, itemName);
        if (!oreIcons.ContainsKey(itemName)) return;

        gameObject.AddComponent<RadarPinComponent>().Create(pinText, itemName, Radius, IconSize, oreIcons[itemName]);
    }

    /// <summary>
    /// Returns the first Material-type drop whose prefab name is a cached pickable key. Returns
    /// null if drops is empty or nothing qualifies.
    /// </summary>
    internal static ItemDrop GetDroppedItem(IEnumerable<ItemDrop> drops)
    {
        // Only names already cached in pickIcons by AddItemPinPickables qualify, so before any
        // pickable pin exists this returns null; drop.name is compared as is against those
        // normalized keys.
        return drops.Where(drop => drop.m_itemData.m_shared.m_itemType == ItemDrop.ItemData.ItemType.Material)
           .FirstOrDefault(drop => pickIcons.ContainsKey(drop.name));
    }

}
