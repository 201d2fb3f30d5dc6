/*
 * Tests for the radar plug-in share a host built once in Host's static constructor: a temp config
 * directory, a plug-in started while console output is captured, an item database, a minimap and a
 * player. WorldTest's constructor reads Host.Plugin, so that setup always runs before a test body.
 * A test spawns inactive objects, sets them up, activates them, then calls Pins, which runs one
 * frame and reads the minimap's pin list. Dispose destroys the spawned objects, returns the player
 * to the origin, restores the kept settings and runs a frame, so no pins carry over.
 */
using BepInEx;
using BepInEx.Configuration;
using UnityEngine;
using WeldaVia.Under_The_Radar;

// The plug-in keeps its settings in static fields and the hooks are static events: it is loaded once, and the tests
// run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// The host's part, done once for the run: the loader starts the plug-in with a config file that holds one user
/// value (IconSize = 32); the game wakes its item database, a minimap and a local player at the origin.
internal static class Host
{
    internal static readonly string ConfigFile;
    internal static readonly string StartLog;
    internal static readonly UnderTheRadarPlugin Plugin;
    internal static readonly List<GameObject> Items = new();
    /// <summary>
    /// Each action sets one kept entry back to the value it held after start; they run in the order
    /// Keep was called.
    /// </summary>
    private static readonly List<Action> restoreSettings = new();

    static Host()
    {
        // The temp directory is set as BepInEx's config path before the plug-in exists, so its
        // config file is read and written there.
        Paths.ConfigPath = Directory.CreateTempSubdirectory("UnderTheRadar").FullName;
        ConfigFile = Path.Combine(Paths.ConfigPath, "WeldaVia.UnderTheRadar.cfg");
        File.WriteAllText(ConfigFile, "[General]\nIconSize = 32\n");
        UnderTheRadarPlugin plugin = null!;
        // The plug-in is created inside Capture, so what it prints on start lands in StartLog.
        StartLog = Capture(() => plugin = new GameObject("BepInEx_Manager").AddComponent<UnderTheRadarPlugin>());
        Plugin = plugin;
        // Radius first, so that the values restored after it are applied.
        Keep(UnderTheRadarPlugin._radius);
        Keep(UnderTheRadarPlugin._enabled, UnderTheRadarPlugin._pintext, UnderTheRadarPlugin._udrdebug, UnderTheRadarPlugin._enablecritters);
        Keep(UnderTheRadarPlugin._locations, UnderTheRadarPlugin._ores);

        // Every icon the tests expect must come from one of these items; each item's sprite
        // carries the item's name, which is what the tests compare.
        foreach (var name in new[] { "Raspberry", "Blueberries", "SurtlingCore", "IronScrap", "TrophyTheElder", "Sap", "Acorn",
                     "StaminaUpgrade_Wraith", "TrophyBoar", "Chitin", "FishRaw", "Fish3", "QueenBee", "CopperOre" })
            Items.Add(Item(name));
        // The database is woken only after Items is filled, so its start sees every item.
        WakeObjectDB();
        new GameObject("_GameMain").AddComponent<Minimap>();
        Player.m_localPlayer = new GameObject("Player").AddComponent<Player>();
    }

    internal static GameObject Item(string name)
    {
        var item = new GameObject(name);
        item.AddComponent<ItemDrop>().m_itemData.m_shared.m_icons = new[] { new Sprite { name = name } };
        return item;
    }

    internal static void WakeObjectDB()
    {
        var gameObject = new GameObject("_GameMain");
        // The component is added while the object is inactive so m_items is set before activation;
        // the debug test wakes a second database this way to capture what gets logged.
        gameObject.SetActive(false);
        gameObject.AddComponent<ObjectDB>().m_items = Items;
        gameObject.SetActive(true);
    }

    internal static string Capture(Action action)
    {
        // The old writer is put back in finally, so an action that throws still leaves the console
        // as it was and the exception propagates.
        var console = Console.Out;
        var log = new StringWriter();
        Console.SetOut(log);
        try { action(); }
        finally { Console.SetOut(console); }
        return log.ToString();
    }

    private static void Keep<T>(params ConfigEntry<T>[] entries)
    {
        foreach (var entry in entries)
        {
            // The value is read now, at Keep time; the closure restores that value, not whatever
            // the entry holds later.
            var value = entry.Value;
            restoreSettings.Add(() => entry.Value = value);
        }
    }

    internal static void RestoreSettings() => restoreSettings.ForEach(restore => restore());
}

/// Each test wakes its own objects near the player and reads the minimap; afterwards they are destroyed, and the
/// player and the settings are put back.
public abstract class WorldTest : IDisposable
{
    private readonly List<GameObject> spawned = new();

    protected WorldTest() => Assert.NotNull(Host.Plugin);

    /// <summary>
    /// x sets only the X coordinate; the default of 10 puts the object 10 units from the player at
    /// the origin, inside the default radius of 70.
    /// </summary>
    protected T Spawn<T>(string name, float x = 10, Action<T>? setUp = null, Transform? parent = null) where T : MonoBehaviour
    {
        var gameObject = new GameObject(name);
        spawned.Add(gameObject);
        // Parent, position and setUp are all applied while the object is inactive, so the
        // component has them when it wakes; setUp may itself call Spawn to add children.
        gameObject.SetActive(false);
        gameObject.transform.position = new Vector3(x, 0, 0);
        gameObject.transform.parent = parent;
        var component = gameObject.AddComponent<T>();
        setUp?.Invoke(component);
        gameObject.SetActive(true);
        return component;
    }

    protected static List<Minimap.PinData> Pins()
    {
        // Pins change only when a frame runs, so each read runs one first; the list returned is
        // the minimap's own field.
        MonoBehaviour.RunFrame();
        return Minimap.instance.m_pins;
    }

    protected static IEnumerable<string> Icons() => Pins().Select(pin => pin.m_icon.name).Order();

    protected static void MovePlayer(float x) => Player.m_localPlayer.transform.position = new Vector3(x, 0, 0);

    public void Dispose()
    {
        spawned.ForEach(UnityEngine.Object.Destroy);
        MovePlayer(0);
        Host.RestoreSettings();
        MonoBehaviour.RunFrame();
    }
}

public class JobTests : WorldTest
{
    [Fact]
    public void StartWritesEverySettingTakesTheUsersValuesAndLogsThem()
    {
        // Each key must follow a newline and be followed by " = ", so it matches only at the start
        // of a line.
        var config = File.ReadAllText(Host.ConfigFile);
        foreach (var key in new[] { "Enabled", "PinText", "udrDebug", "Radius", "IconSize", "1.1 Locations", "1.2 Locations",
                     "2.1 Pickables", "2.2 Pickables", "3.1 Critters", "3.2 Critters", "4.1 Ores", "4.2 Ores" })
            Assert.Contains($"\n{key} = ", config);
        Assert.Contains("IconSize = 32", config);
        // 70 is the default Radius, since the preset file holds none.
        Assert.Contains("Radius=70", Host.StartLog);
        Assert.Contains("IconSize=32", Host.StartLog);
    }

    [Fact]
    public void ItemHashesMapEachNameToItsItemsIcon()
    {
        UnderTheRadarPlugin._udrdebug.Value = true;
        var log = Host.Capture(Host.WakeObjectDB);
        Assert.Matches(@"MLL Locations List Name = Crypt +Icon Used = SurtlingCore", log);
        Assert.Matches(@"MOL Ore List Name = Copper +Icon Used = CopperOre", log);
        Assert.DoesNotContain("Name = Wolf", log);
    }

    [Fact]
    public void LocationsVegvisirsAndSpecialLocationsArePinned()
    {
        // Seven objects are spawned, two of them vegvisirs under a location and a room, and six
        // pins are expected, sorted by icon name.
        Spawn<Location>("Crypt(Clone)", setUp: crypt => Spawn<Vegvisir>("Vegvisir_GDKing", parent: crypt.transform));
        Spawn<Room>("Room", setUp: room => Spawn<Vegvisir>("Vegvisir_GDKing_Room", parent: room.transform));
        Spawn<ResourceRoot>("YggdrasilRoot");
        Spawn<SapCollector>("SapCollector");
        Spawn<Destructible>("Spawner");
        Assert.Equal(new[] { "Acorn", "Sap", "StaminaUpgrade_Wraith", "SurtlingCore", "TrophyTheElder", "TrophyTheElder" }, Icons());
    }

    [Fact]
    public void PickableIsPinnedUntilPicked()
    {
        var bush = Spawn<Pickable>("RaspberryBush(Clone)", setUp: pickable => pickable.m_itemPrefab = Host.Items[0]);
        // An item that the ObjectDB doesn't hold gets no pin.
        Spawn<Pickable>("Pickable_Thistle(Clone)", setUp: pickable => pickable.m_itemPrefab = Host.Item("Thistle"));
        var pin = Assert.Single(Pins());
        Assert.Equal(("Raspberry", "Raspberry"), (pin.m_name, pin.m_icon.name));
        bush.SetPicked(true);
        Assert.Empty(Pins());
    }

    [Fact]
    public void CrittersArePinnedAndAFishShowsItsOwnItem()
    {
        Spawn<Character>("Boar(Clone)");
        Spawn<Leviathan>("Leviathan(Clone)");
        Spawn<Beehive>("Beehive(Clone)");
        // A DropOnDestroyed named Beehive gets the same icon as the Beehive component, so QueenBee
        // appears twice.
        Spawn<DropOnDestroyed>("Beehive");
        // The fish's pin must use the Fish3 item, not FishRaw.
        Spawn<Fish>("Fish3(Clone)");
        Assert.Equal(new[] { "Chitin", "Fish3", "QueenBee", "QueenBee", "TrophyBoar" }, Icons());
    }

    [Fact]
    public void OreIsPinned()
    {
        Spawn<Destructible>("MineRock_Copper");
        Assert.Equal(new[] { "CopperOre" }, Icons());
    }

    [Fact]
    public void PinShowsWithinRadiusFollowsItsObjectAndGoes()
    {
        var boar = Spawn<Character>("Boar(Clone)");
        var pin = Assert.Single(Pins());
        // The icon size of 32 comes from the preset config file.
        Assert.Equal(("Boar(Clone)", "TrophyBoar", 32f), (pin.m_name, pin.m_icon.name, pin.m_iconSize));
        boar.transform.position = new Vector3(20, 0, 0);
        Assert.Equal(20, Assert.Single(Pins()).m_pos.x);
        // With the boar at x 20, the player at 91 is 71 away, beyond the radius of 70, so the pin
        // is removed; at 89 it is 69 away and returns.
        MovePlayer(91);
        Assert.Empty(Pins());
        MovePlayer(89);
        Assert.Single(Pins());
        UnityEngine.Object.Destroy(boar.gameObject);
        Assert.Empty(Pins());
    }

    [Fact]
    public void ChangedSettingIsSavedAndApplied()
    {
        UnderTheRadarPlugin._enablecritters.Value = false;
        // The file already holds the new value before any frame runs.
        Assert.Contains("3.1 Critters = False", File.ReadAllText(Host.ConfigFile));
        Spawn<Character>("Boar(Clone)");
        Assert.Empty(Pins());
    }
}

public class SettingsTests : WorldTest
{
    [Fact]
    public void ListIsTrimmedAndDeduplicated()
    {
        UnderTheRadarPlugin._ores.Value = " Copper ,,Tin,Copper";
        // Spaces are trimmed, the empty entry between the commas is dropped and the second Copper
        // is removed, keeping first-seen order.
        Assert.Equal(new[] { "Copper", "Tin" }, Host.Plugin.Ores);
    }

    [Fact]
    public void RadiusAbove150IsSetBackTo150()
    {
        UnderTheRadarPlugin._radius.Value = 151;
        // The clamp is written back to the entry, so both the entry and the plug-in's Radius read
        // 150.
        Assert.Equal((150f, 150f), (UnderTheRadarPlugin._radius.Value, Host.Plugin.Radius));
        Assert.Contains("Radius = 150", File.ReadAllText(Host.ConfigFile));
    }

    [Fact]
    public void ChangeWhileRadiusIsBelow10IsSavedButNotApplied()
    {
        // With Radius at 5, the next change reaches the file but not the plug-in, which keeps
        // PinText true and Radius 70.
        UnderTheRadarPlugin._radius.Value = 5;
        UnderTheRadarPlugin._pintext.Value = false;
        Assert.Contains("PinText = False", File.ReadAllText(Host.ConfigFile));
        Assert.Equal((true, 70f), (Host.Plugin.PinText, Host.Plugin.Radius));
    }

    [Fact]
    public void EnabledOffAfterStartAddsNoPins()
    {
        UnderTheRadarPlugin._enabled.Value = false;
        Spawn<Character>("Boar_Off(Clone)");
        Assert.Empty(Pins());
    }
}

public class MatchingTests : WorldTest
{
    [Fact]
    public void NameIsMatchedCaseInsensitivelyAnywhere()
    {
        // The name is in different case and has text on both sides of Crypt, yet it still matches
        // the Crypt entry.
        Spawn<Location>("old_CRYPT_hall");
        Assert.Equal(new[] { "SurtlingCore" }, Icons());
    }

    [Fact]
    public void CryptAndSunkenCryptKeepTheirOwnIconsWhateverTheOrder()
    {
        // Crypt is listed first although SunkenCrypt_M also contains Crypt; the sunken crypt must
        // still get IronScrap.
        UnderTheRadarPlugin._locations.Value = "Crypt,SunkenCrypt";
        Spawn<Location>("SunkenCrypt_M(Clone)");
        Spawn<Location>("Crypt_M(Clone)");
        Assert.Equal(new[] { "IronScrap", "SurtlingCore" }, Icons());
    }

    [Fact]
    public void NameWhoseIconItemIsMissingGetsNoPin()
    {
        Spawn<Character>("Wolf_M(Clone)");
        Assert.Empty(Pins());
    }
}

public class PickableTests : WorldTest
{
    [Fact]
    public void AlreadyPickedGetsNoPin()
    {
        // m_picked is set before activation, so the bush is already picked when it wakes.
        Spawn<Pickable>("RaspberryBush_P(Clone)", setUp: pickable => (pickable.m_itemPrefab, pickable.m_picked) = (Host.Items[0], true));
        Assert.Empty(Pins());
    }

    [Fact]
    public void VariantUsesItsSharedItem()
    {
        // The prefab's own item, Blueberry, is not in the ObjectDB; the pin still takes its name
        // and icon from the Blueberries item held there.
        Spawn<Pickable>("BlueberryBush_P(Clone)", setUp: pickable => pickable.m_itemPrefab = Host.Item("Blueberry"));
        var pin = Assert.Single(Pins());
        Assert.Equal(("Blueberries", "Blueberries"), (pin.m_name, pin.m_icon.name));
    }
}

public class RadarPinTests : WorldTest
{
    [Fact]
    public void PinHasNoNameWhenPinTextIsOff()
    {
        UnderTheRadarPlugin._pintext.Value = false;
        Spawn<Character>("Boar_R(Clone)");
        // The pin still exists; only its name is empty.
        Assert.Equal("", Assert.Single(Pins()).m_name);
    }
}
