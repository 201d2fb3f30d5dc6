/*
 * Registers the plugin's BepInEx settings, copies them into plain fields, and hooks game object
 * start-up methods so that matching objects get minimap pins. Awake binds all the settings, saves
 * once, and calls Reload to build the snapshot arrays and flags. It then subscribes ReloadSettings
 * to later setting changes and installs the hooks only if the plugin is enabled at that moment.
 * Each hook runs the game's own method first, tests the object's name against the Locations,
 * Pickables, Critters or Ores array, and hands matches to UnderTheRadarUtils. Reload and
 * UpdateItemHashesHook both rebuild the utility's icon maps; Reload does so only once an ObjectDB
 * instance exists.
 */
using System;
using System.IO;
using System.Linq;
using BepInEx;
using BepInEx.Configuration;

namespace WeldaVia.Under_The_Radar {
    // ReSharper disable once ClassNeverInstantiated.Global
    [BepInPlugin("WeldaVia.UnderTheRadar", "UnderTheRadar", "3.1.3")]
    [BepInProcess("valheim.exe")]
    public class UnderTheRadarPlugin : BaseUnityPlugin {
        /// <summary>
        /// Bound entries that back the settings. They stay null until Awake runs, so nothing may
        /// read them before then. The hooks use the copies Reload makes instead of reading these
        /// entries.
        /// </summary>
        public static ConfigEntry<bool> _enabled = null!;
        public static ConfigEntry<bool> _pintext = null!;

        public static ConfigEntry<bool> _enablelocations = null!;
        public static ConfigEntry<string> _locations = null!;
  
        public static ConfigEntry<bool> _enablepickables = null!;
        public static ConfigEntry<string> _pickables = null!;

        public static ConfigEntry<bool> _enablecritters = null!;
        public static ConfigEntry<string> _critters = null!;
        
        public static ConfigEntry<bool> _enableores = null!;
        public static ConfigEntry<string> _ores = null!;

        public static ConfigEntry<float> _radius = null!;
        public static ConfigEntry<float> _iconSize = null!;

        public static ConfigEntry<bool> _udrdebug = null!;

        /// <summary>
        /// Snapshot of the settings, written by Reload. The string arrays start null, but Reload
        /// always assigns them: either a parsed list or, through Array.Resize on a null reference,
        /// a new empty array. After Awake they are therefore never null.
        /// </summary>
        public bool Enabled;
        public string[] Locations = null!;
        public string[] Pickables = null!;
        public string[] Critters = null!;
        public string[] Ores = null!;
        public bool EnableRooms;
        public bool EnableCritters;
        public bool EnableLocations;
        public bool EnablePickables;
        public bool EnableOres;
        public float Radius;
        public float IconSize;
        public bool udrDebug;
        public bool PinText;
        /// <summary>
        /// Config directory with a trailing separator, so a file name can be appended directly.
        /// </summary>
        public static string ConfigPath => $"{BepInEx.Paths.ConfigPath}{Path.DirectorySeparatorChar}";
        private void Awake() {
            // With save-on-set turned off, the Bind calls below do not each rewrite the file; the
            // single Save afterwards writes all the defaults at once.
            Config.SaveOnConfigSet = false;

            _enabled = Config.Bind("General", "Enabled", true, "Turn me on...");
            _pintext = Config.Bind("General", "PinText", true, "Turn on Pin Text...");

            _udrdebug = Config.Bind("General", "udrDebug", false,
                "Enable debugging.  This will show you what icons are mapped to the game objects, amongst other things.");
            
            // Reload clamps values above 150, and values below 10 stop ReloadSettings from
            // reloading at all.
            _radius = Config.Bind("General", "Radius", 70f, "The radius of detection. Default is 70 and Max is 150...");
            _iconSize = Config.Bind("General", "IconSize", 64f,
                "The size of icons on minimap (64 - default size, 32 for small is good).");

            _enablelocations = Config.Bind("Items To Configure", "1.1 Locations", true, "Enable Locations");
            // Each list default is stored as one comma-separated string that Reload splits back
            // into an array, so an entry cannot itself contain a comma.
            _locations = Config.Bind("Items To Configure", "1.2 Locations", string.Join(",", new[] { "SunkenCrypt", "Crypt", "MountainCave", "Vendor", "MudPile", "TrollCave", "Hut", "Cabin", "House", "Tower", "Ruin", "Dolmen", "Ship", "Grave", "Well", "Camp", "FireHole", "DrakeNest", "TarPit", "Spawner", "Rune", "Henge", "Village", "Eikthyr", "GDKing", "Bonemass", "GoblinKing", "DragonQueen", "SeekerQueen", "InfestedTree", "RoadPost", "Excavation", "LightHouse", "Fortress", "DvergrTown", "DvergrBoss", "altar_crystal", "YggdrasilRoot", "SapCollector", "Knarr" }), "Locations to show on minimap.");

            _enablepickables = Config.Bind("Items To Configure", "2.1 Pickables", true, "Enable Pickables");
            _pickables = Config.Bind("Items To Configure", "2.2 Pickables",
                string.Join(",", new[] { "Mushroom", "Turnip", "Carrot", "Raspberry", "Blueberry", "Thistle", "Chitin", "Crystal", "Cloudberry", "Barley", "Flax", "Onion", "SurtlingCore", "Totem", "BlackCore" }), "Pickables to show on minimap.");

            _enablecritters = Config.Bind("Items To Configure", "3.1 Critters", true, "Enable Critters");
            _critters = Config.Bind("Items To Configure", "3.2 Critters",
                string.Join(",", new[] { "Fish", "Beehive", "Serpent", "Leviathan", "Golem", "Troll", "Wraith", "Abomination", "Fenring", "Boar", "Deer", "Neck", "Wolf", "Hatchling", "Deathsquito", "Lox", "BlobTar", "Blob", "BlobElite", "Leech", "Draugr", "Surtling", "Chicken", "Hare", "Gjall", "Seeker", "Tick", "Dvergr" }), "Critters to show on minimap.");

            _enableores = Config.Bind("Items To Configure", "4.1 Ores", true, "Enable Ores");
            _ores = Config.Bind("Items To Configure", "4.2 Ores", string.Join(",", new[] { "Tin", "Copper", "Silver", "Iron", "Obsidian", "Sword", "Giant_Helmet", "Giant_Ribs", "Giant_Skull" }), "Ores to show on minimap.");
            

            Config.Save();
            // Reload runs before the SettingChanged subscription, so any write it makes to an
            // entry here does not trigger a second reload.
            Reload();
            // Watch for config changes and act accordingly
            Config.SettingChanged += ReloadSettings;
            // Hooks are installed only if the plugin is enabled at start-up. Turning Enabled on
            // later through the config does not add them, while turning it off makes every
            // installed hook return right after the game's method.
            if (!Enabled) return;

            // Map needs to be created after item hashes generated
            On.ObjectDB.UpdateItemHashes += UpdateItemHashesHook;
            On.Destructible.Awake += DestructibleAwakeHook;
            On.DropOnDestroyed.Awake += DropOnDestroyedAwakeHook;
            On.Pickable.Awake += PickableAwakeHook;
            On.Pickable.SetPicked += PickableSetPickedHook;
            On.Location.Awake += LocationAwakeHook;
            On.Leviathan.Awake += LeviathanAwakeHook;
            On.Fish.Start += FishStartHook;
            On.Character.Awake += CharacterAwakeHook;
            On.Beehive.Awake += BeehiveAwakeHook;
            On.ResourceRoot.Awake += ResourceRootAwakeHook;
            On.SapCollector.Awake += SapCollectorAwakeHook;
            On.Room.Awake += RoomAwakeHook;
        }

        private void OnDestroy() => Logger.LogWarning("Destroying UnderTheRadar plugin");

        /// <summary>
        /// Runs for any setting change. It saves the file because automatic saving is off, and
        /// skips Reload while Radius is below 10. For example, a Radius of 5 is saved, but the
        /// earlier snapshot, including the old Radius, stays in use.
        /// </summary>
        public void ReloadSettings(object sender, SettingChangedEventArgs arg) {
            Config.Save();
            if (_radius.Value >= 10) Reload();
        }

        /// <summary>
        /// Copies every entry into the snapshot fields and, if the game's ObjectDB exists, rebuilds
        /// the icon maps from the new arrays. It can run many times, and each call replaces the
        /// arrays rather than editing them.
        /// </summary>
        public void Reload() {
            Enabled = _enabled.Value;
            PinText = _pintext.Value; 
            
            EnableLocations = _enablelocations.Value;
            if (!_enablelocations.Value) {
                // Disabling a category empties its array, which makes that category's
                // length-checking hooks return early.
                Array.Resize(ref Locations, 0);
            }
            else {
                // Parsing example: "Tin, Copper,,Tin" splits into "Tin", " Copper" and "Tin" (the
                // empty piece is dropped). Trimming gives "Tin", "Copper", "Tin", and Distinct
                // leaves "Tin", "Copper". Distinct is case-sensitive, so "tin" and "Tin" would
                // both stay.
                Locations = _locations.Value
                    .Split(new[] { ',' },StringSplitOptions.RemoveEmptyEntries)
                    .Select(s => s.Trim())        
                    .Distinct()
                    .ToArray();
            }

            EnablePickables = _enablepickables.Value;
            if (!_enablepickables.Value) {
                Array.Resize(ref Pickables, 0);
            }
            else {
                Pickables = _pickables.Value
                    .Split(new[] { ',' },StringSplitOptions.RemoveEmptyEntries)
                    .Select(s => s.Trim())        
                    .Distinct()
                    .ToArray();
            }

            EnableCritters = _enablecritters.Value;
            if (!_enablecritters.Value) {
                Array.Resize(ref Critters, 0);
            } 
            else {
                Critters = _critters.Value
                    .Split(new[] { ',' },StringSplitOptions.RemoveEmptyEntries)
                    .Select(s => s.Trim())        
                    .Distinct()
                    .ToArray();
            }

            EnableOres = _enableores.Value;
            if (!_enableores.Value) {
                Array.Resize(ref Ores, 0);
            }
            else {
                Ores = _ores.Value
                    .Split(new[] { ',' },StringSplitOptions.RemoveEmptyEntries)
                    .Select(s => s.Trim())        
                    .Distinct()
                    .ToArray();
            }

            // A value over 150 is written back to the entry. Once SettingChanged is subscribed,
            // that write raises the event, so ReloadSettings runs Reload again, nested, with 150,
            // which needs no further clamp.
            if (_radius.Value > 150f) {
                _radius.Value = 150f;
            } 
            Radius = _radius.Value;
            IconSize = _iconSize.Value;
            udrDebug = _udrdebug.Value;
            
            Logger.LogInfo($"Enabled={Enabled} " + Environment.NewLine +
                          $"PinText={PinText} " + Environment.NewLine +
                          $"Debugging={udrDebug} " + Environment.NewLine + 
                          $"Radius={Radius} " + Environment.NewLine + 
                          $"IconSize={IconSize} " + Environment.NewLine +
                          $"Pickables Enabled=({_enablepickables.Value})" + Environment.NewLine +
                          $"Pickables=({_pickables.Value})" + Environment.NewLine +
                          $"Locations Enabled=({_enablelocations.Value})" + Environment.NewLine +
                          $"Locations=({_locations.Value}" + Environment.NewLine +
                          $"Critters Enabled=({_enablecritters.Value})" + Environment.NewLine +
                          $"Critters=({_critters.Value}" + Environment.NewLine +
                          $"Ores Enabled=({_enableores.Value})" + Environment.NewLine +
                          $"Ores=({_ores.Value}");
            // Saved again because the clamp may have changed Radius and automatic saving is off.
            Config.Save();
            
            

            // Just so we don't error if config reloaded before game has loaded
            var odb = ObjectDB.instance;
            // Before the game creates its ObjectDB there is nothing to build icons from;
            // UpdateItemHashesHook builds them later instead.
            if (!odb) return;

            UnderTheRadarUtils.LoadMasterLocIcons(Locations, udrDebug, odb);
            UnderTheRadarUtils.LoadMasterPickIcons(Pickables, udrDebug, odb);
            UnderTheRadarUtils.LoadMasterOreIcons(Ores, udrDebug, odb);
            UnderTheRadarUtils.LoadMasterCritterIcons(Critters, udrDebug, odb);
            
            Logger.LogWarning($"Pickables Length = {Pickables.Length}");                        
            Logger.LogWarning($"Locations Length = {Locations.Length}");                        
            Logger.LogWarning($"Critters Length = {Critters.Length}");                        
            Logger.LogWarning($"Ores Length = {Ores.Length}");
            Logger.LogInfo("Under The Radar Settings Updated");
        }

        // This executes the default method and then does what we want to create the new pins
        private void UpdateItemHashesHook(On.ObjectDB.orig_UpdateItemHashes orig, ObjectDB self) {
            // The original runs first so the item hashes are current before the maps are built.
            // The four loaders use the ObjectDB passed in rather than the static instance.
            orig(self);
            if (!Enabled) return;
            UnderTheRadarUtils.LoadMasterLocIcons(Locations, udrDebug, self);
            UnderTheRadarUtils.LoadMasterPickIcons(Pickables, udrDebug, self);
            UnderTheRadarUtils.LoadMasterOreIcons(Ores, udrDebug, self);
            UnderTheRadarUtils.LoadMasterCritterIcons(Critters, udrDebug, self);
        }

        /// <summary>
        /// Pins a fish whose object name contains any Critters entry, compared in lower case.
        /// Example: "Fish3(Clone)" lowers to "fish3(clone)", which contains "fish". The loop stops
        /// at that entry, and the pin is added with the current PinText, Radius and IconSize.
        /// </summary>
        private void FishStartHook(On.Fish.orig_Start orig, Fish self) {
            orig(self);
            if (!Enabled) return;

            bool match = false;
            if (Critters.Length == 0) return;
            foreach (var element in Critters) {
                match = self.name.ToLower().Contains(element.ToLower());
                if (match) break;
            }

            if (!match) return;
            
            UnderTheRadarUtils.AddItemPinCritter(PinText, udrDebug, Radius, IconSize, self.gameObject);
        }

        /// <summary>
        /// Same lower-case substring test as FishStartHook, applied to beehives.
        /// </summary>
        private void BeehiveAwakeHook(On.Beehive.orig_Awake orig, Beehive self) {
            orig(self);
            if (!Enabled) return;

            bool match = false;
            if (Critters.Length == 0) return;
            foreach (var element in Critters) {
                match = self.name.ToLower().Contains(element.ToLower());
                if (match) break;
            }

            if (!match) return;
            
            UnderTheRadarUtils.AddItemPinCritter(PinText, udrDebug, Radius, IconSize, self.gameObject);
        }
        
        /// <summary>
        /// Character covers every creature, so this substring test is the main path for critters.
        /// Short entries catch several kinds: "Blob" also matches names containing "BlobElite" or
        /// "BlobTar", and "Troll" matches any name with "troll" in it.
        /// </summary>
        private void CharacterAwakeHook(On.Character.orig_Awake orig, Character self) {
            orig(self);
            if (!Enabled) return;

            bool match = false;
            if (Critters.Length == 0) return;
            foreach (var element in Critters) {
                match = self.name.ToLower().Contains(element.ToLower());
                if (match) break;
            }

            if (!match) return;
            
            UnderTheRadarUtils.AddItemPinCritter(PinText, udrDebug, Radius, IconSize, self.gameObject);
        }
        
        private void HumanoidAwakeHook(On.Humanoid.orig_Awake orig, Humanoid self) {
            orig(self);
            if (!Enabled) return;

            bool match = false;
            if (Critters.Length == 0) return;
            foreach (var element in Critters) {
                match = self.name.ToLower().Contains(element.ToLower());
                if (match) break;
            }

            if (!match) return;
            
            UnderTheRadarUtils.AddItemPinCritter(PinText, udrDebug, Radius, IconSize, self.gameObject);
        }
        
        /// <summary>
        /// Same critter substring test, applied to leviathans.
        /// </summary>
        private void LeviathanAwakeHook(On.Leviathan.orig_Awake orig, Leviathan self) {
            orig(self);
            if (!Enabled) return;

            bool match = false;
            if (Critters.Length == 0) return;
            foreach (var element in Critters) {
                match = self.name.ToLower().Contains(element.ToLower());
                if (match) break;
            }

            if (!match) return;
            
            UnderTheRadarUtils.AddItemPinCritter(PinText, udrDebug, Radius, IconSize, self.gameObject);
        }

        private void ResourceRootAwakeHook(On.ResourceRoot.orig_Awake orig, ResourceRoot self) {
            orig(self);
            if (!Enabled) return;
            if (Locations.Length == 0) return;

            // Unlike the name hooks, this needs an exact, case-sensitive "YggdrasilRoot" entry in
            // Locations. Array.Find returns null when no entry equals it, and then no pin is
            // added.
            if (Array.Find(Locations, element => element == "YggdrasilRoot") != null) {
                UnderTheRadarUtils.AddItemPinLocation(PinText, udrDebug, Radius, IconSize, self.gameObject);
            }
        }
        
        private void SapCollectorAwakeHook(On.SapCollector.orig_Awake orig, SapCollector self) {
            orig(self);
            if (!Enabled) return;
            if (Locations.Length == 0) return;

            // Same exact-entry rule, keyed on "SapCollector".
            if (Array.Find(Locations, element => element == "SapCollector") != null) {
                UnderTheRadarUtils.AddItemPinLocation(PinText, udrDebug, Radius, IconSize, self.gameObject);
            }
        }
        
        private void RoomAwakeHook(On.Room.orig_Awake orig, Room self) {
            orig(self);
            if (!Enabled) return;
            if (Locations.Length == 0) return;
            
            // Any Vegvisir below a room is pinned whenever Locations is non-empty, whatever the
            // list contains, and a warning is logged for each one found.
            var vegvisir = self.GetComponentInChildren<Vegvisir>();
            if (vegvisir != null) {
                UnityEngine.Debug.LogWarning("Room Vege found = " + vegvisir.name);
                UnderTheRadarUtils.AddItemPinLocation(PinText, udrDebug, Radius, IconSize, vegvisir.gameObject);
            }
        }

        /// <summary>
        /// Pins a location whose name contains any Locations entry, then also pins a Vegvisir found
        /// beneath it. Both pins use the same PinText, Radius and IconSize snapshot.
        /// </summary>
        private void LocationAwakeHook(On.Location.orig_Awake orig, Location self) {
            bool match = false;
            
            orig(self);
            if (!Enabled) return;
            if (Locations.Length == 0) return;
            
            foreach (var element in Locations) {
                match = self.name.ToLower().Contains(element.ToLower());
                if (match) break;
            }
            
            if (!match) return;
            
            // Add the location itself
            UnderTheRadarUtils.AddItemPinLocation(PinText, udrDebug, Radius, IconSize, self.gameObject);
            
            // Add the Vegvisir in the location if there is one
            var vegvisir = self.GetComponentInChildren<Vegvisir>();
            if (vegvisir != null) {
                // Make sure it isn't disabled in the config
                foreach (var element in Locations) {
                    match = self.name.ToLower().Contains(element.ToLower());
                    if (match) break;
                }
                if (match) {
                    UnityEngine.Debug.LogWarning("Location Vege found = " + vegvisir.name);
                    UnderTheRadarUtils.AddItemPinLocation(PinText, udrDebug, Radius, IconSize, vegvisir.gameObject);
                }
            }
        }
        
        /// <summary>
        /// Ore pins come from destructible objects whose names contain an Ores entry, compared in
        /// lower case, for example "MineRock_Tin" containing "tin".
        /// </summary>
        private void DestructibleAwakeHook(On.Destructible.orig_Awake orig, Destructible self) {
            orig(self);
            if (!Enabled) return;

            bool match = false;
            // This early return also skips the location special cases below, so spawners, crystal
            // altars and mud piles get no pin from this hook while Ores is empty.
            if (Ores.Length == 0) return;
            
            // specialcases
            if (self.name.ToLower().Contains("spawner")) {
                // These three names are pinned as locations by fixed substring, without consulting
                // Locations. Each returns before the ore test, so such an object never also gets
                // an ore pin.
                UnderTheRadarUtils.AddItemPinLocation(PinText, udrDebug, Radius, IconSize, self.gameObject);
                return;
            }
            if (self.name.ToLower().Contains("altar_crystal")) {
                UnderTheRadarUtils.AddItemPinLocation(PinText, udrDebug, Radius, IconSize, self.gameObject);
                return;
            }
            if (self.name.ToLower().Contains("mudpile")) {
                UnderTheRadarUtils.AddItemPinLocation(PinText, udrDebug, Radius, IconSize, self.gameObject);
                return;
            }
            
            foreach (var element in Ores) {
                match = self.name.ToLower().Contains(element.ToLower());
                if (match) break;
            }

            if (!match) return;
            
            UnderTheRadarUtils.AddItemPinOre(PinText, udrDebug, Radius, IconSize, self.gameObject);
        }

        private void DropOnDestroyedAwakeHook(On.DropOnDestroyed.orig_Awake orig, DropOnDestroyed self) {
            orig(self);
            if (!Enabled) return;
            // Only objects whose WildSearch result is "Beehive" go on. The Critters test is then
            // LINQ Contains on the array, an exact, case-sensitive match against the name with
            // "(Clone)" removed; for example, "Beehive(Clone)" becomes "Beehive".
            if (UnderTheRadarUtils.WildSearch(self.name, "Beehive") != "Beehive") return;
            if (!Critters.Contains(self.name.Replace("(Clone)", ""))) return;

            UnderTheRadarUtils.AddItemPinCritter(PinText, udrDebug, Radius, IconSize, self.gameObject);
        }
        private void PickableAwakeHook(On.Pickable.orig_Awake orig, Pickable self) {
            orig(self);
            if (!Enabled) return;
            // An empty Pickables list returns before any name test. Otherwise the lower-case
            // substring test below decides, e.g. "Pickable_Mushroom" contains "mushroom".
            if (Pickables.Length == 0) return;
            bool match = false;

            foreach (var element in Pickables) {
                match = self.name.ToLower().Contains(element.ToLower());
                if (match) break;
            }

            if (!match) return;

            // The ItemDrop on the prefab is passed to the pin helper. A missing ItemDrop, or a
            // pickable that is already picked when it wakes, means no pin is made.
            var itemDrop = self.m_itemPrefab.GetComponent<ItemDrop>();

            if (!itemDrop || self.m_picked) return;
            
            UnderTheRadarUtils.AddItemPinPickables(PinText, udrDebug, Radius, IconSize, self.gameObject, itemDrop);
        }


        /// <summary>
        /// When a matching pickable is picked, its RadarPinComponent, if the object has one, is
        /// destroyed. Setting picked back to false does nothing here. Matching uses the current
        /// Pickables, so if an entry was removed after the pin was made, the component stays.
        /// </summary>
        private void PickableSetPickedHook(On.Pickable.orig_SetPicked orig, Pickable self, bool picked) {
            orig(self, picked);
            if (!Enabled) return;
            if (!picked) return;
            bool match = false;

            foreach (var element in Pickables) {
                match = self.name.ToLower().Contains(element.ToLower());
                if (match) break;
            }

            if (!match) return;

            var radarPinComponent = self.gameObject.GetComponent<RadarPinComponent>();
            if (!radarPinComponent) return;

            Destroy(radarPinComponent);
        }
    }
}
