/*
 * On the server only, these hooks replace the Shrine of Chance's random roll with draws from
 * finite shuffled bags, scale the shrine's spawn credit cost and selection weight by configured
 * factors, and can spawn a ring of shrines around the first player on stage one. Awake fills the
 * static config entries before it subscribes the hooks, so every hook reads current values through
 * them, and OnDestroy removes the same four hooks. Shrine bag state lives in a
 * ShrineChanceBagMarket component on each shrine. Spawn card state lives in a
 * ShrineChanceSpawnCardManager component on the scene director. Both components are added the
 * first time they are needed.
 */
using System;
using BepInEx;
using BepInEx.Configuration;
using R2API;
using R2API.Utils;
using RoR2;
using ShrineBag.Settings;
using ShrineBag.Testing;
using ShrineBag.Utils;
using UnityEngine;
using UnityEngine.Networking;

namespace ShrineBag;

/// <summary>
/// Makes <see cref="ShrineChanceBehavior"/> use finite, shuffled bags of outcomes instead of being fully random.
/// </summary>
[BepInPlugin("com.solnoto.shrinebag", "Shrine Bag", "1.2.2")]
[NetworkCompatibility(CompatibilityLevel.NoNeedForSync, VersionStrictness.DifferentModVersionsAreOk)]
[BepInDependency("com.rune580.riskofoptions", BepInDependency.DependencyFlags.SoftDependency)]
public sealed class Plugin : BaseUnityPlugin
{
    /// <summary>
    /// Static so the static hook methods can read them; they stay null until RegisterSettings runs
    /// in Awake.
    /// </summary>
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
    internal static ConfigEntry<bool> Megumin;
    
    public void Awake()
    {
        // The Risk of Options registration reads these static entries, so they must be filled
        // first.
        RegisterSettings();
        TryRegisterRiskOfOptions();
        
        // Hooks for the Shrine of Chance.
        On.RoR2.ShrineChanceBehavior.AddShrineStack += ShrineChanceBehavior_AddShrineStack;
        On.RoR2.SceneDirector.PopulateScene += SceneDirector_PopulateScene;
        
        // Hook for generating interactables (we'll use this to edit weights).
        On.RoR2.SceneDirector.GenerateInteractableCardSelection += SceneDirector_GenerateInteractableCardSelection;
        
        // Hook to spawn the council after leaving a vehicle.
        On.RoR2.VehicleSeat.OnPassengerExit += VehicleSeat_OnPassengerExit;
    }

    public void OnDestroy()
    {
        On.RoR2.ShrineChanceBehavior.AddShrineStack -= ShrineChanceBehavior_AddShrineStack;
        On.RoR2.SceneDirector.PopulateScene -= SceneDirector_PopulateScene;
        On.RoR2.SceneDirector.GenerateInteractableCardSelection -= SceneDirector_GenerateInteractableCardSelection;
        
        On.RoR2.VehicleSeat.OnPassengerExit -= VehicleSeat_OnPassengerExit;
    }

    #region Hooks

    /// <summary>
    /// Each activation draws one outcome from the shrine's current bag and forces the original
    /// method's roll to produce that outcome.
    /// </summary>
    private static void ShrineChanceBehavior_AddShrineStack(On.RoR2.ShrineChanceBehavior.orig_AddShrineStack origAddShrineStack, ShrineChanceBehavior self, Interactor activator)
    {
        // Falling through to the original keeps vanilla random behaviour on clients, when the
        // shrine is missing or when the mod is disabled.
        if (!NetworkServer.active || self is null || !Enabled.Value)
        {
            origAddShrineStack(self, activator);
            return;
        }
        
        // The market lives as long as the shrine object does. Its generation mode and bag count
        // are fixed on its first use, while the reward and failure counts are passed again for
        // every new bag.
        var market = self.GetComponent<ShrineChanceBagMarket>() ?? self.gameObject.AddComponent<ShrineChanceBagMarket>();
        // TryDraw only runs once a bag was obtained. TryGetUsableBag replaces an empty bag, so a
        // false result here means the market has no bags left to give.
        if (!market.TryGetUsableBag(RewardCount.Value, FailureCount.Value, BagGenMode.Value, BagGenCount.Value, OnlyTrimLast.Value, out var bag) || !bag.TryDraw(out var rewarded))
        {
            // No usable bag (or exhausted) means no more chances of buying the shrine.
            self.GetComponent<PurchaseInteraction>()?.SetAvailable(false);
            // The original method is skipped, so nothing is rolled for this activation.
            return;
        }
        // Negative values mean the purchase will be rewarded.
        // Positive values mean it will trigger the failure event.
        var originalFailureChance = self.failureChance;
        // Forcing the chance outside 0..1 makes the original roll land on the drawn outcome
        // whatever random value it uses.
        self.failureChance = rewarded ? -1f : 1f;

        if (rewarded)
        {
            // Allow one more purchase after this one unless the market has run out of bags.
            self.maxPurchaseCount = self.successfulPurchaseCount + (market.IsDepleted ? 1 : 2);
        }
        
        // Do the purchase.
        try
        {
            // The finally block restores failureChance even if the original throws.
            origAddShrineStack(self, activator);
        }
        finally
        {
            // Restore the original chance to not mess up the shrine.
            self.failureChance = originalFailureChance;
        }
    }

    /// <summary>
    /// The original builds the weighted card pool first, and only the Shrine of Chance entry in it
    /// is rescaled.
    /// </summary>
    private static WeightedSelection<DirectorCard> SceneDirector_GenerateInteractableCardSelection(On.RoR2.SceneDirector.orig_GenerateInteractableCardSelection origGenerateInteractableCardSelection, SceneDirector self)
    {
        var weights = origGenerateInteractableCardSelection(self);
        
        // A factor within 0.01 of 1, such as 1.005, is treated as unchanged and skips the asset
        // loading.
        if (!NetworkServer.active || self is null || !Enabled.Value || WeightFactor.Value.AboutEquals(1f, 0.01f))
            return weights;

        var manager = self.GetComponent<ShrineChanceSpawnCardManager>() ?? self.gameObject.AddComponent<ShrineChanceSpawnCardManager>();
        try
        {
            // This throws InvalidOperationException when no pool entry matches a loaded card, and
            // also when a card asset fails to load. Both cases are swallowed by the catch below.
            manager.ApplyWeightFactor(weights, WeightFactor.Value);
        }
        catch (InvalidOperationException)
        {
            // A card pool without a Shrine of Chance keeps its weights, and the scene still populates.
        }

        return weights;
    }
    
    /// <summary>
    /// Credit costs are set before the original runs so the population of this scene already uses
    /// them.
    /// </summary>
    private static void SceneDirector_PopulateScene(On.RoR2.SceneDirector.orig_PopulateScene origPopulateScene, SceneDirector self)
    {
        if (!NetworkServer.active || self is null)
        {
            origPopulateScene(self);
            return;
        }

        // Clearing the flag on every population lets the council spawn at most once per populated
        // scene.
        TheEvilCouncil.Prepare();
        var manager = self.GetComponent<ShrineChanceSpawnCardManager>() ?? self.gameObject.AddComponent<ShrineChanceSpawnCardManager>();
        // When the mod is disabled or the factor is about 1, a manager that already scaled costs
        // puts back its recorded originals. A freshly added manager has nothing to reset.
        if (Enabled.Value && !CreditsFactor.Value.AboutEquals(1f, 0.01f))
        {
            manager.ApplyCreditCostFactor(CreditsFactor.Value);
        }
        else if (manager.Initialized)
        {
            manager.ResetCreditCost();
        }
        
        origPopulateScene(self);
    }
    
    private static void VehicleSeat_OnPassengerExit(On.RoR2.VehicleSeat.orig_OnPassengerExit origOnPassengerExit, VehicleSeat self, GameObject passenger)
    {
        // The original exit runs first, so the passenger has already left the seat before anything
        // spawns.
        origOnPassengerExit(self, passenger);

        if (!NetworkServer.active || self is null || passenger is null || !Enabled.Value)
        {
            return;
        }
        // The original exit has already cleared the seat's body, so the passenger's own body stands in.
        var body = self.currentPassengerBody ?? passenger.GetComponent<CharacterBody>();
        // A stageClearCount of 0 limits spawning to the first stage.
        if (body is null || !body.isPlayerControlled || Run.instance.stageClearCount != 0)
        {
            // We don't want to spawn shrines if we for some reason ejected a bot, or we are not on the first stage.
            return;
        }
        if (TheEvilCouncil.AlreadySpawned || !CouncilEnabled.Value)
        {
            return;
        }
        
        // BeEvil sets AlreadySpawned, so later exits in the same scene do nothing.
        TheEvilCouncil.BeEvil(CouncilSize.Value);
    }
    
    #endregion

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
    /// Risk of Options is only a soft dependency, so every call goes through the compat wrapper and
    /// is skipped when the mod is absent.
    /// </summary>
    private void TryRegisterRiskOfOptions()
    {
        if (!ModSettingsManagerCompat.Enabled)
            return;
        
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
            // The float sliders show two decimals with a 0.01 step, e.g. "x1.25".
            ModSettingsManagerCompat.AddSliderOption(CreditsFactor, new ModSettingsManagerCompat.AddFloatSliderOptionConfig(false, "x{0:0.00}", 0.01f));
            ModSettingsManagerCompat.AddSliderOption(WeightFactor, new ModSettingsManagerCompat.AddFloatSliderOptionConfig(false, "x{0:0.00}", 0.01f));
            ModSettingsManagerCompat.AddCheckboxOption(CouncilEnabled);
            ModSettingsManagerCompat.AddSliderOption(CouncilSize);
            ModSettingsManagerCompat.AddCheckboxOption(Megumin);
        }
        catch (Exception ex)
        {
            // A failure here only loses the in-game menu; the config entries keep working from the
            // file.
            Logger.LogWarning($"Could not register Risk of Options settings: {ex}");
        }
    }
}
