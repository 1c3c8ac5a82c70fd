/*
 * Feature tests drive a Game test harness end to end. Each test builds a Game, changes Plugin
 * settings, spawns shrines or a director, and then checks shrine outcomes, spawn card costs and
 * weights, networked spawns and the written config file. Disposing a Game ends that test's world.
 * The settings test creates two games in turn, so the second one reads config text taken from the
 * first. The assertions expect a base shrine cost of 20, choice weights of 4 and 6, and a council
 * centred on (10, 5).
 */
using System.IO;
using System.Linq;
using RiskOfOptions;
using RiskOfOptions.OptionConfigs;
using RiskOfOptions.Options;
using RoR2;
using ShrineBag.Settings;
using UnityEngine;
using UnityEngine.Networking;
using Xunit;

namespace ShrineBag.Tests;

public class FeatureTests
{
    /// <summary>
    /// Once the plugin object is destroyed, changing every factor and enabling the council must
    /// have no effect.
    /// </summary>
    [Fact]
    public void LoadingHooksTheShrinesAndUnloadingRemovesEveryHook()
    {
        using var game = new Game();
        var shrine = game.NewShrine();
        Game.BuyUntilClosed(shrine);
        Assert.NotNull(shrine.GetComponent<ShrineChanceBagMarket>());

        UnityEngine.Object.Destroy(game.PluginObject);
        Plugin.CreditsFactor.Value = 1.5f;
        Plugin.WeightFactor.Value = 2f;
        Plugin.CouncilEnabled.Value = true;
        game.StartStage(0);
        game.AssertShrinesWeightsAndCostsAreVanilla();
        // Leaving the seat is what triggers the council, so an empty spawned set shows that hook
        // is gone as well.
        game.Seat.OnPassengerExit(game.Player.gameObject);
        Assert.Empty(NetworkServer.spawned);
    }

    [Fact]
    public void SettingsAreWrittenWithDefaultsReadBackAndClamped()
    {
        string defaults;
        using (var game = new Game())
        {
            defaults = File.ReadAllText(game.ConfigFile);
            // Each setting is written as one "key = value" line, which gives eleven such lines.
            Assert.Equal(11, defaults.Split('\n').Count(l => l.Contains(" = ")));
            Assert.Contains("Total Rewards per Bag = 2", defaults);
        }

        // Each replacement tests a different outcome. 50 rewards is above the slider maximum of
        // 20, and a council of 1 is raised to 3. An unknown mode name and an unparseable
        // multiplier fall back to Exact and 1. A weight multiplier of 2.5 and 3 failures are in
        // range and are kept.
        string edited = defaults.Replace("Total Rewards per Bag = 2", "Total Rewards per Bag = 50")
            .Replace("Max. Failures per Bag = 4", "Max. Failures per Bag = 3")
            .Replace("Council Size = 5", "Council Size = 1")
            .Replace("Bag Gen. Mode = Exact", "Bag Gen. Mode = Sometimes")
            .Replace("Weight Multiplier = 1", "Weight Multiplier = 2.5")
            .Replace("Credit Cost Multiplier = 1", "Credit Cost Multiplier = lots");
        using (var game = new Game(edited))
        {
            Assert.Equal((20, 3, 3), (Plugin.RewardCount.Value, Plugin.FailureCount.Value, Plugin.CouncilSize.Value));
            Assert.Equal((ModSettings.BagGenModeKey.Exact, 2.5f, 1f), (Plugin.BagGenMode.Value, Plugin.WeightFactor.Value, Plugin.CreditsFactor.Value));
            // The file is rewritten with the clamped values, so 50 comes back as 20 and there are
            // still eleven settings.
            string written = File.ReadAllText(game.ConfigFile);
            Assert.Equal(11, written.Split('\n').Count(l => l.Contains(" = ")));
            Assert.Contains("Total Rewards per Bag = 20", written);
        }
    }

    /// <summary>
    /// Every setting should appear as exactly one option, keyed by its config key, only when Risk
    /// of Options is available.
    /// </summary>
    [Fact]
    public void TheOptionsMenuHoldsOneOptionPerSettingOnlyWithRiskOfOptions()
    {
        using (var game = new Game(riskOfOptions: true))
        {
            Assert.Contains("finite, shuffled bags", ModSettingsManager.Description);
            Assert.Equal((256f, 256f), (ModSettingsManager.Icon.rect.width, ModSettingsManager.Icon.rect.height));
            var kinds = ModSettingsManager.Options.ToDictionary(o => o.Entry.Key, o => o.GetType());
            Assert.Equal(11, kinds.Count);
            Assert.Equal(typeof(CheckBoxOption), kinds["Enabled"]);
            Assert.Equal(typeof(ChoiceOption), kinds["Bag Gen. Mode"]);
            var rewards = Assert.IsType<IntSliderConfig>(ModSettingsManager.Options.Single(o => o.Entry.Key == "Total Rewards per Bag").Config);
            Assert.Equal((1, 20), (rewards.min, rewards.max));
            foreach (var key in new[] { "Credit Cost Multiplier", "Weight Multiplier" })
            {
                var step = Assert.IsType<StepSliderConfig>(ModSettingsManager.Options.Single(o => o.Entry.Key == key).Config);
                // Both multipliers share a slider from 0.1 to 8 in steps of 0.01.
                Assert.Equal((0.1f, 8f, 0.01f), (step.min, step.max, step.increment));
            }
        }
        // Without Risk of Options, no options are registered.
        using (var game = new Game(riskOfOptions: false))
        {
            Assert.Empty(ModSettingsManager.Options);
        }
    }

    [Fact]
    public void AShrineGivesItsBagThenCloses()
    {
        using var game = new Game();
        for (int i = 0; i < 20; i++)
        {
            // With the default of 2 rewards and up to 4 failures, each shrine gives exactly two
            // rewards and ends on a reward.
            var outcomes = Game.BuyUntilClosed(game.NewShrine());
            Assert.Equal(2, outcomes.Count(o => o));
            Assert.InRange(outcomes.Count(o => !o), 0, 4);
            Assert.True(outcomes.Last());
        }
    }

    [Fact]
    public void TheCreditCostMultiplierScalesAllThreeCardsAndResets()
    {
        using var game = new Game();
        var director = game.NewDirector();
        // Each call sets the factor and then repopulates, so the cost is recomputed from 20 rather
        // than compounded: 20 × 1.5 = 30, back to 20 at 1, then 30 again.
        void AssertCosts(float factor, int cost)
        {
            Plugin.CreditsFactor.Value = factor;
            director.PopulateScene();
            // The plain, Snowy and Sandy shrine cards must all scale together.
            Assert.All(new[] { "", "Snowy", "Sandy" }, variant => Assert.Equal(cost, Game.Card(variant).directorCreditCost));
        }
        AssertCosts(1.5f, 30);
        AssertCosts(1f, 20);
        AssertCosts(1.5f, 30);
        // The stage ends.
        UnityEngine.Object.Destroy(director.gameObject);
        // Destroying the director at stage end restores the base cost of 20.
        Assert.Equal(20, Game.Card().directorCreditCost);
    }

    [Fact]
    public void TheWeightMultiplierScalesOnlyTheShrineCard()
    {
        using var game = new Game();
        Plugin.WeightFactor.Value = 2f;
        var selection = game.NewDirector().GenerateInteractableCardSelection();
        // With a factor of 2, the shrine's weight of 4 becomes 8 while the other card stays at 6.
        Assert.Equal((8f, 6f), (selection.GetChoice(0).weight, selection.GetChoice(1).weight));
    }

    [Fact]
    public void TheCouncilRingsThePlayerOnceOnTheFirstStage()
    {
        using var game = new Game();
        Plugin.CouncilEnabled.Value = true;
        Plugin.CouncilSize.Value = 4;
        game.StartStage(0);
        var director = game.NewDirector();
        // Zero credit stops the director from spawning anything else, so spawned holds only the
        // council.
        director.interactableCredit = 0;
        director.PopulateScene();

        game.Seat.OnPassengerExit(game.Player.gameObject);
        var council = NetworkServer.spawned.ToList();
        Assert.Equal(4, council.Count);
        Assert.All(council, shrine => Assert.NotNull(shrine.GetComponent<ShrineChanceBehavior>()));
        var distances = council.Select(shrine => Vector3.Distance(shrine.transform.position, game.Player.corePosition)).ToList();
        // All shrines sit on a ring at one distance, between 5 and 15, from the player, and their
        // mean x and z are 10 and 5.
        Assert.All(distances, d => Assert.Equal(distances[0], d, 0.001f));
        Assert.InRange(distances[0], 5f, 15f);
        Assert.Equal(10f, council.Average(s => s.transform.position.x), 0.001f);
        Assert.Equal(5f, council.Average(s => s.transform.position.z), 0.001f);

        // A second exit must not ring the player again.
        game.Seat.OnPassengerExit(game.Player.gameObject);
        Assert.Equal(4, NetworkServer.spawned.Count);

        // On a later stage, repopulating and exiting adds no new council.
        Run.instance.stageClearCount = 1;
        director.PopulateScene();
        game.Seat.OnPassengerExit(game.Player.gameObject);
        Assert.Equal(4, NetworkServer.spawned.Count);
    }
}
