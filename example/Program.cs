// The start: does the host's part, the loader's and the game's, and no more. The plug-in's config file is
// BepInEx/config/WeldaVia.UnderTheRadar.cfg under the current folder; edit it and run again.
using BepInEx;
using UnityEngine;
using WeldaVia.Under_The_Radar;

// The loader: its config folder, and the plug-in added to a game object.
Paths.ConfigPath = Path.Combine(Directory.GetCurrentDirectory(), "BepInEx", "config");
new GameObject("BepInEx_Manager").AddComponent<UnderTheRadarPlugin>();

// The game: the item database with the items whose icons the default lists name for the world below.
var items = new List<GameObject>();
foreach (var name in new[] { "Blueberries", "SurtlingCore", "TrophyTheElder", "TrophyFrostTroll", "TrophyBoar", "FishRaw", "Fish3", "QueenBee", "CopperOre", "TrophyWolf" })
{
    var item = new GameObject(name);
    item.AddComponent<ItemDrop>().m_itemData.m_shared.m_icons = new[] { new Sprite { name = name } };
    items.Add(item);
}
Spawn<ObjectDB>("_GameMain", 0, 0, objectDB => objectDB.m_items = items);
Spawn<Minimap>("_GameMain", 0, 0);
var player = Player.m_localPlayer = Spawn<Player>("Player", 0, 0);

// The world: one object for each kind of pin, the troll cave beyond the default Radius of 70.
Spawn<Location>("Crypt4(Clone)", 20, 0, crypt => Spawn<Vegvisir>("Vegvisir_GDKing", 22, 1, parent: crypt.transform));
Spawn<Location>("TrollCave02(Clone)", 120, 0);
var bush = Spawn<Pickable>("BlueberryBush(Clone)", 10, 5, pickable => pickable.m_itemPrefab = items[0]);
Spawn<Character>("Boar(Clone)", 30, 10);
Spawn<Fish>("Fish3(Clone)", -15, 0);
Spawn<Beehive>("Beehive(Clone)", 5, -20);
Spawn<Destructible>("MineRock_Copper(Clone)", 40, -5);
ShowPins("World woken, player at (0, 0, 0)");

bush.SetPicked(true);
ShowPins("Blueberry bush picked");

player.transform.position = new Vector3(100, 0, 0);
ShowPins("Player moved to (100, 0, 0)");

// As a settings manager does: Radius set through its config entry, then a wolf woken 100 away from the player.
UnderTheRadarPlugin._radius.Value = 500f;
Spawn<Character>("Wolf(Clone)", 200, 0);
ShowPins($"Radius set to 500, which the plug-in sets back to {UnderTheRadarPlugin._radius.Value}; a wolf woken at (200, 0, 0)");

// As the game does: the object is set up while inactive, then woken.
static T Spawn<T>(string name, float x, float z, Action<T>? setUp = null, Transform? parent = null) where T : MonoBehaviour
{
    var gameObject = new GameObject(name);
    gameObject.SetActive(false);
    gameObject.transform.position = new Vector3(x, 0, z);
    gameObject.transform.parent = parent;
    var component = gameObject.AddComponent<T>();
    setUp?.Invoke(component);
    gameObject.SetActive(true);
    return component;
}

static void ShowPins(string step)
{
    for (var frame = 0; frame < 3; frame++) MonoBehaviour.RunFrame();
    Console.WriteLine($"--- {step}: {Minimap.instance.m_pins.Count} pins");
    foreach (var pin in Minimap.instance.m_pins)
        Console.WriteLine($"    name '{pin.m_name}', icon {pin.m_icon.name}, at {pin.m_pos}, size {pin.m_iconSize}");
}
