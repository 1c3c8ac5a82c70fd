/*
 * Makes Shrines of Chance draw their outcomes from finite, shuffled bags instead of rolling at
 * random. It also scales the shrine's director credit cost and selection weight, and can call
 * TheEvilCouncil when a player leaves a vehicle seat on the first stage. Awake binds the config
 * entries, then adds the optional Risk of Options menu, then subscribes the four hooks; OnDestroy
 * removes the same four. The config entries are static, so each hook reads the current values
 * every time it runs. Every hook does its extra work only while NetworkServer is active.
 */
using System;
using System.Runtime.CompilerServices;
using BepInEx;
using BepInEx.Configuration;
using R2API.Utils;
using RoR2;
using ShrineBag.Settings;
using ShrineBag.Testing;
using ShrineBag.Utils;
using UnityEngine;
using UnityEngine.Networking;

namespace ShrineBag
{
    [BepInPlugin("com.solnoto.shrinebag", "Shrine Bag", "1.2.3")]
    [NetworkCompatibility(R2API.Utils.CompatibilityLevel.NoNeedForSync, R2API.Utils.VersionStrictness.DifferentModVersionsAreOk)]
    [BepInDependency("com.rune580.riskofoptions", BepInDependency.DependencyFlags.SoftDependency)] //Disabling this mod shouldn't break configs
    public sealed class Plugin : BaseUnityPlugin
    {
        //Configuration interface used for normal configs and RiskOfOptions

        internal static ConfigEntry<bool> Enabled;
        internal static ConfigEntry<int> RewardCount;
        internal static ConfigEntry<int> FailureCount;
        internal static ConfigEntry<ModSettings.BagGenModeKey> BagGenMode;
        internal static ConfigEntry<int> BagGenCount;
        internal static ConfigEntry<bool> OnlyTrimLast;
        internal static ConfigEntry<float> CreditsFactor;
        internal static ConfigEntry<float> WeightFactor;
        internal static ConfigEntry<bool> CouncilEnabled;
        internal static ConfigEntry<int> CouncilSize;
        internal static ConfigEntry<bool> Megumin;//chortle

        public void Awake()
        {
            // This order matters: TryRegisterRiskOfOptions passes these static entries to the
            // options menu, and they are still null until RegisterSettings has run.
            RegisterSettings();
            TryRegisterRiskOfOptions();

            On.RoR2.ShrineChanceBehavior.AddShrineStack += ShrineChanceBehavior_AddShrineStack;
            On.RoR2.SceneDirector.PopulateScene += SceneDirector_PopulateScene;
            On.RoR2.SceneDirector.GenerateInteractableCardSelection += SceneDirector_GenerateInteractableCardSelection;

            On.RoR2.VehicleSeat.OnPassengerExit += VehicleSeat_OnPassengerExit;
        }

        public void OnDestroy()
        {
            On.RoR2.ShrineChanceBehavior.AddShrineStack -= ShrineChanceBehavior_AddShrineStack;
            On.RoR2.SceneDirector.PopulateScene -= SceneDirector_PopulateScene;
            On.RoR2.SceneDirector.GenerateInteractableCardSelection -= SceneDirector_GenerateInteractableCardSelection;

            On.RoR2.VehicleSeat.OnPassengerExit -= VehicleSeat_OnPassengerExit;
        }

        /// <summary>
        /// Each shrine gets a ShrineChanceBagMarket component, added on its first use, that holds
        /// its bag. One outcome is drawn per purchase, the failure chance is overridden for the
        /// call, and then it is put back.
        /// </summary>
        private void ShrineChanceBehavior_AddShrineStack(On.RoR2.ShrineChanceBehavior.orig_AddShrineStack origAddShrineStack, ShrineChanceBehavior self, Interactor activator)
        {
            // On clients, or when the mod is disabled, the game's own random behaviour runs
            // unchanged.
            if (!NetworkServer.active || self == null || !Enabled.Value)
            {
                origAddShrineStack(self, activator);
                return;
            }

            //data stored in components could be lost on special "rewind"-like scenarios as the components are unique to each Shrine instance

            var thisShrineBagMarket = self.GetComponent<ShrineChanceBagMarket>() ?? self.gameObject.AddComponent<ShrineChanceBagMarket>();
            // If the market cannot give a bag with outcomes left, the shrine's PurchaseInteraction
            // is switched off and the original method is skipped, so no stack is added.
            if (!thisShrineBagMarket.TryGetUsableBag(RewardCount.Value, FailureCount.Value, BagGenMode.Value, BagGenCount.Value, OnlyTrimLast.Value, out var currentBag)
                || !currentBag.TryDraw(out bool rewarded))
            {
                self.GetComponent<PurchaseInteraction>()?.SetAvailable(false);
                return;
            }

            // Saved so the finally block can restore the shrine's own chance, even if the original
            // method throws.
            float originalFailureChance = self.failureChance;

            //forced outcome for this purchase
            self.failureChance = rewarded ? -1f : 1f;

            // This sets how many purchases the shrine allows after a reward. With 3 successful
            // purchases and bags remaining, the maximum becomes 5; if the market is depleted, it
            // becomes 4.
            if (rewarded)
                self.maxPurchaseCount = self.successfulPurchaseCount + (thisShrineBagMarket.IsDepleted ? 1 : 2);

            try { origAddShrineStack(self, activator); }
            finally { self.failureChance = originalFailureChance; }
        }

        /// <summary>
        /// Runs the original first and then scales the Shrine of Chance card's weight inside the
        /// returned selection. A factor within 0.01 of 1, such as 1.005, is treated as unchanged
        /// and skipped.
        /// </summary>
        private WeightedSelection<DirectorCard> SceneDirector_GenerateInteractableCardSelection(On.RoR2.SceneDirector.orig_GenerateInteractableCardSelection origGenerateInteractableCardSelection, SceneDirector self)
        {
            var result = origGenerateInteractableCardSelection(self);

            if (!NetworkServer.active || self == null || result == null
                || !Enabled.Value || WeightFactor.Value.AboutEquals(1f, 0.01f))
            {
                return result;
            }

            // This component on the SceneDirector loads and caches the shrine's spawn card
            // variants.
            ShrineChanceSpawnCardManager cardManager = self.GetComponent<ShrineChanceSpawnCardManager>() ?? self.gameObject.AddComponent<ShrineChanceSpawnCardManager>();
            try
            {
                cardManager.ApplyWeightFactor(result, WeightFactor.Value);
            }
            catch (Exception e)
            {
                // A failure, such as the shrine card not being found in the selection, is only
                // logged, and the selection is still returned.
                Logger.LogWarning($"Couldn't apply Shrine of Chance Spawn Card weight factor: {e}");
            }

            return result;
        }

        /// <summary>
        /// The credit cost is set on the shared spawn card assets before the original population
        /// runs, so the director spends the scaled cost. When the mod is disabled or the factor is
        /// about 1, an initialized manager puts the original costs back.
        /// </summary>
        private void SceneDirector_PopulateScene(On.RoR2.SceneDirector.orig_PopulateScene origPopulateScene, SceneDirector self)
        {
            if (!NetworkServer.active || self == null)
            {
                origPopulateScene(self);
                return;
            }

            // Called on every server-side scene population, before the spawn card adjustments.
            TheEvilCouncil.Prepare();
            try
            {
                var cardManager = self.GetComponent<ShrineChanceSpawnCardManager>() ?? self.gameObject.AddComponent<ShrineChanceSpawnCardManager>();
                // The manager's assets are loaded only when scaling is needed; resetting is
                // skipped if they were never loaded, because then nothing was changed.
                if (Enabled.Value && !CreditsFactor.Value.AboutEquals(1f, 0.01f))
                {
                    cardManager.ApplyCreditCostFactor(CreditsFactor.Value);
                }
                else if (cardManager.Initialized)
                {
                    cardManager.ResetCreditCost();
                }
            }
            catch (Exception) { } //uh
            finally { origPopulateScene(self); }
        }

        /// <summary>
        /// Runs the original exit first. It calls TheEvilCouncil only on the server, only when both
        /// the mod and the council are enabled, only for a player-controlled body, only before any
        /// stage is cleared, and only once per spawn state.
        /// </summary>
        private void VehicleSeat_OnPassengerExit(On.RoR2.VehicleSeat.orig_OnPassengerExit origOnPassengerExit, VehicleSeat self, GameObject passenger)
        {
            origOnPassengerExit(self, passenger);

            if (!NetworkServer.active || self == null || passenger == null || !Enabled.Value || !CouncilEnabled.Value) return;
            try
            {
                // If the seat no longer has a passenger body, the CharacterBody on the exiting
                // passenger object is used instead.
                CharacterBody? body = self.currentPassengerBody ?? passenger.GetComponent<CharacterBody>();
                if (body == null || !body.isPlayerControlled) return;

                if (Run.instance == null || Run.instance.stageClearCount != 0) return;
                if (TheEvilCouncil.AlreadySpawned) return;

                TheEvilCouncil.BeEvil(CouncilSize.Value);
            }
            catch (Exception) { } //uh
        }



        /// <summary>
        /// Binds each ModSettings definition to this plugin's config file and stores the resulting
        /// entry for the hooks to read.
        /// </summary>
        private void RegisterSettings()
        {
            Enabled = ModSettings.Enabled.RegisterFor(this);
            RewardCount = ModSettings.RewardCount.RegisterFor(this);
            FailureCount = ModSettings.FailureCount.RegisterFor(this);
            BagGenMode = ModSettings.BagGenMode.RegisterFor(this);
            BagGenCount = ModSettings.BagGenCount.RegisterFor(this);
            OnlyTrimLast = ModSettings.OnlyTrimLastBag.RegisterFor(this);
            CreditsFactor = ModSettings.CreditsFactor.RegisterFor(this);
            WeightFactor = ModSettings.WeightFactor.RegisterFor(this);
            CouncilEnabled = ModSettings.CouncilEnabled.RegisterFor(this);
            CouncilSize = ModSettings.CouncilSize.RegisterFor(this);
            Megumin = ModSettings.Megumin.RegisterFor(this);
        }

        /// <summary>
        /// Risk of Options is a soft dependency, so this returns early when its compatibility layer
        /// reports it is absent. Any failure here is only logged, and the config entries keep
        /// working without the menu.
        /// </summary>
        private void TryRegisterRiskOfOptions()
        {
            if (!ModSettingsManagerCompat.Enabled) return;
            try
            {
                ModSettingsManagerCompat.SetModDescription("Makes Shrines of Chance use finite, shuffled bags instead of being fully random!");
                ModSettingsManagerCompat.SetModIcon(ModIcon.Load());
                ModSettingsManagerCompat.AddCheckboxOption(Enabled);
                ModSettingsManagerCompat.AddSliderOption(RewardCount);
                ModSettingsManagerCompat.AddSliderOption(FailureCount);
                ModSettingsManagerCompat.AddChoiceOption(BagGenMode);
                ModSettingsManagerCompat.AddSliderOption(BagGenCount);
                ModSettingsManagerCompat.AddCheckboxOption(OnlyTrimLast);
                // The factor sliders show values like "x1.25" and move in steps of 0.01.
                ModSettingsManagerCompat.AddSliderOption(CreditsFactor, new ModSettingsManagerCompat.AddFloatSliderOptionConfig(false, "x{0:0.00}", 0.01f));
                ModSettingsManagerCompat.AddSliderOption(WeightFactor, new ModSettingsManagerCompat.AddFloatSliderOptionConfig(false, "x{0:0.00}", 0.01f));
                ModSettingsManagerCompat.AddCheckboxOption(CouncilEnabled);
                ModSettingsManagerCompat.AddSliderOption(CouncilSize);
                ModSettingsManagerCompat.AddCheckboxOption(Megumin);
            }
            catch (Exception e)
            {
                Logger.LogWarning($"Could not register Risk of Options settings: {e}");
            }
        }
    }
}
