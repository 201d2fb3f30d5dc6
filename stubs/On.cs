// Stand-in for the game's hook assembly (namespace On): for each hooked game method, its orig_ and hook_ delegates and
// the static event that the plug-in adds its hooks to. The stand-in game method hands its own body to Run..., which
// calls the last hook added, with the hooks added before it and at last the body as its orig.
using System;

namespace On
{
    public class Hooks
    {
        internal static TOrig Chain<THook, TOrig>(THook hooks, TOrig body, Func<THook, TOrig, TOrig> wrap) where THook : Delegate
        {
            if (hooks != null)
                foreach (THook hook in hooks.GetInvocationList()) body = wrap(hook, body);
            return body;
        }
    }

    /// The hooks of the Awake of game class T.
    public class AwakeHooks<T> : Hooks
    {
        public delegate void orig_Awake(T self);
        public delegate void hook_Awake(orig_Awake orig, T self);
        public static event hook_Awake Awake;

        internal static void RunAwake(T self, orig_Awake body) => Chain(Awake, body, (hook, orig) => s => hook(orig, s))(self);
    }

    public class Pickable : AwakeHooks<global::Pickable>
    {
        public delegate void orig_SetPicked(global::Pickable self, bool picked);
        public delegate void hook_SetPicked(orig_SetPicked orig, global::Pickable self, bool picked);
        public static event hook_SetPicked SetPicked;

        internal static void RunSetPicked(global::Pickable self, bool picked, orig_SetPicked body) =>
            Chain(SetPicked, body, (hook, orig) => (s, p) => hook(orig, s, p))(self, picked);
    }

    public class Fish : Hooks
    {
        public delegate void orig_Start(global::Fish self);
        public delegate void hook_Start(orig_Start orig, global::Fish self);
        public static event hook_Start Start;

        internal static void RunStart(global::Fish self, orig_Start body) => Chain(Start, body, (hook, orig) => s => hook(orig, s))(self);
    }

    public class ObjectDB : Hooks
    {
        public delegate void orig_UpdateItemHashes(global::ObjectDB self);
        public delegate void hook_UpdateItemHashes(orig_UpdateItemHashes orig, global::ObjectDB self);
        public static event hook_UpdateItemHashes UpdateItemHashes;

        internal static void RunUpdateItemHashes(global::ObjectDB self, orig_UpdateItemHashes body) =>
            Chain(UpdateItemHashes, body, (hook, orig) => s => hook(orig, s))(self);
    }

    public class Location : AwakeHooks<global::Location> { }
    public class Leviathan : AwakeHooks<global::Leviathan> { }
    public class Beehive : AwakeHooks<global::Beehive> { }
    public class ResourceRoot : AwakeHooks<global::ResourceRoot> { }
    public class SapCollector : AwakeHooks<global::SapCollector> { }
    public class Room : AwakeHooks<global::Room> { }
    public class Destructible : AwakeHooks<global::Destructible> { }
    public class DropOnDestroyed : AwakeHooks<global::DropOnDestroyed> { }
    public class Character : AwakeHooks<global::Character> { }
    public class Humanoid : AwakeHooks<global::Humanoid> { }
}
