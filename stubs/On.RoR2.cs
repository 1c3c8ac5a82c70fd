// Stand-in for the game's hook assembly (namespace On.RoR2): an event per hooked method. Calling the method runs the newest hook, whose orig leads to the older hooks and at last to the vanilla body.
using System;
using UnityEngine;

namespace On.RoR2
{
    /// <summary>
    /// Each Chain method turns its event's subscribers into one callable delegate through Build,
    /// whose wrap lambda adapts a hook to the orig signature. Unlike the game's hook events, which
    /// install a detour as soon as a hook is added, these events only store delegates, which run
    /// only through a chain Chain has built.
    /// </summary>
    internal static class HookChain
    {
        /// <summary>Wraps the vanilla body in each hook, oldest first, so the newest one runs first.</summary>
        internal static TOrig Build<THook, TOrig>(THook hooks, TOrig vanilla, Func<THook, TOrig, TOrig> wrap) where THook : Delegate
        {
            foreach (THook hook in hooks?.GetInvocationList() ?? Array.Empty<Delegate>()) vanilla = wrap(hook, vanilla);
            return vanilla;
        }
    }

    public static class ShrineChanceBehavior
    {
        public delegate void orig_AddShrineStack(global::RoR2.ShrineChanceBehavior self, global::RoR2.Interactor activator);
        public delegate void hook_AddShrineStack(orig_AddShrineStack orig, global::RoR2.ShrineChanceBehavior self, global::RoR2.Interactor activator);

        public static event hook_AddShrineStack AddShrineStack;

        internal static orig_AddShrineStack Chain(orig_AddShrineStack vanilla)
            => HookChain.Build(AddShrineStack, vanilla, (hook, orig) => (self, activator) => hook(orig, self, activator));
    }

    public static class SceneDirector
    {
        public delegate void orig_PopulateScene(global::RoR2.SceneDirector self);
        public delegate void hook_PopulateScene(orig_PopulateScene orig, global::RoR2.SceneDirector self);
        public delegate global::RoR2.WeightedSelection<global::RoR2.DirectorCard> orig_GenerateInteractableCardSelection(global::RoR2.SceneDirector self);
        public delegate global::RoR2.WeightedSelection<global::RoR2.DirectorCard> hook_GenerateInteractableCardSelection(orig_GenerateInteractableCardSelection orig, global::RoR2.SceneDirector self);

        public static event hook_PopulateScene PopulateScene;
        public static event hook_GenerateInteractableCardSelection GenerateInteractableCardSelection;

        internal static orig_PopulateScene Chain(orig_PopulateScene vanilla)
            => HookChain.Build(PopulateScene, vanilla, (hook, orig) => self => hook(orig, self));

        internal static orig_GenerateInteractableCardSelection Chain(orig_GenerateInteractableCardSelection vanilla)
            => HookChain.Build(GenerateInteractableCardSelection, vanilla, (hook, orig) => self => hook(orig, self));
    }

    public static class VehicleSeat
    {
        public delegate void orig_OnPassengerExit(global::RoR2.VehicleSeat self, GameObject passenger);
        public delegate void hook_OnPassengerExit(orig_OnPassengerExit orig, global::RoR2.VehicleSeat self, GameObject passenger);

        public static event hook_OnPassengerExit OnPassengerExit;

        internal static orig_OnPassengerExit Chain(orig_OnPassengerExit vanilla)
            => HookChain.Build(OnPassengerExit, vanilla, (hook, orig) => (self, passenger) => hook(orig, self, passenger));
    }
}
