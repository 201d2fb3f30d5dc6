// Stand-in for the game's own classes (global namespace): only the members that the plug-in, the example and the
// tests call. Each hooked method passes its own body to the hooks of namespace On as orig.
using System.Collections.Generic;
using UnityEngine;

public static class StringExtensionMethods
{
    /// A deterministic hash of our own: the same string gives the same number on every run.
    public static int GetStableHashCode(this string str)
    {
        unchecked
        {
            var hash = 17;
            foreach (var c in str) hash = hash * 31 + c;
            return hash;
        }
    }
}

public class ObjectDB : MonoBehaviour
{
    public static ObjectDB instance;
    public List<GameObject> m_items = new List<GameObject>();
    private readonly Dictionary<int, GameObject> itemByHash = new Dictionary<int, GameObject>();

    private void Awake()
    {
        instance = this;
        UpdateItemHashes();
    }

    private void UpdateItemHashes() => On.ObjectDB.RunUpdateItemHashes(this, self =>
    {
        itemByHash.Clear();
        foreach (var item in m_items) itemByHash[item.name.GetStableHashCode()] = item;
    });

    public GameObject GetItemPrefab(int hash) => itemByHash.TryGetValue(hash, out var item) ? item : null;
    public GameObject GetItemPrefab(string name) => GetItemPrefab(name.GetStableHashCode());
}

public class ItemDrop : MonoBehaviour
{
    public ItemData m_itemData = new ItemData();

    public class ItemData
    {
        public SharedData m_shared = new SharedData();

        public enum ItemType { None, Material }

        public class SharedData
        {
            public string m_name = "";
            public ItemType m_itemType;
            public Sprite[] m_icons = new Sprite[0];
        }
    }
}

public class Pickable : MonoBehaviour
{
    public GameObject m_itemPrefab;
    public bool m_picked;

    private void Awake() => On.Pickable.RunAwake(this, self => { });
    public void SetPicked(bool picked) => On.Pickable.RunSetPicked(this, picked, (self, value) => self.m_picked = value);
}

public class Location : MonoBehaviour { private void Awake() => On.Location.RunAwake(this, self => { }); }
public class Leviathan : MonoBehaviour { private void Awake() => On.Leviathan.RunAwake(this, self => { }); }
public class Beehive : MonoBehaviour { private void Awake() => On.Beehive.RunAwake(this, self => { }); }
public class ResourceRoot : MonoBehaviour { private void Awake() => On.ResourceRoot.RunAwake(this, self => { }); }
public class SapCollector : MonoBehaviour { private void Awake() => On.SapCollector.RunAwake(this, self => { }); }
public class Room : MonoBehaviour { private void Awake() => On.Room.RunAwake(this, self => { }); }
public class Destructible : MonoBehaviour { private void Awake() => On.Destructible.RunAwake(this, self => { }); }
public class DropOnDestroyed : MonoBehaviour { private void Awake() => On.DropOnDestroyed.RunAwake(this, self => { }); }
public class Fish : MonoBehaviour { private void Start() => On.Fish.RunStart(this, self => { }); }
public class Vegvisir : MonoBehaviour { }

public class Character : MonoBehaviour { protected virtual void Awake() => On.Character.RunAwake(this, self => { }); }
public class Humanoid : Character { protected override void Awake() => On.Humanoid.RunAwake(this, self => base.Awake()); }

public class Player : Humanoid
{
    public static Player m_localPlayer;
}

public class Minimap : MonoBehaviour
{
    public static Minimap instance;
    /// The pins on the map, public so that a run can read them.
    public List<PinData> m_pins = new List<PinData>();

    public enum PinType { None }

    /// The game sizes a pin's drawn icon (m_iconElement); this stand-in draws nothing and keeps the size in m_iconSize.
    public class PinData
    {
        public string m_name;
        public Vector3 m_pos;
        public Sprite m_icon;
        public float m_iconSize;
    }

    private void Awake() => instance = this;

    public PinData AddPin(Vector3 pos, PinType type, string name, bool save, bool isChecked)
    {
        var pin = new PinData { m_name = name, m_pos = pos };
        m_pins.Add(pin);
        return pin;
    }

    public void RemovePin(PinData pin) => m_pins.Remove(pin);
}
