/*
 * Rule tests check ShrineChanceBag and ShrineChanceBagMarket directly, by draining bags through
 * TryDraw and markets through TryGetUsableBag. Each drawn outcome is recorded as true for a reward
 * and false for a failure. The remaining tests check that hooks stay off on a client or when the
 * plugin is disabled. They also cover the warning for a card pool without the shrine and the
 * clamping of enum settings.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ShrineBag.Settings;
using UnityEngine;
using UnityEngine.Networking;
using Xunit;
using static ShrineBag.Settings.ModSettings;

namespace ShrineBag.Tests;

public class RuleTests
{
    /// <summary>
    /// Draws until TryDraw returns false, giving the bag's whole outcome sequence in order.
    /// </summary>
    private static List<bool> Draw(ShrineChanceBag bag)
    {
        var outcomes = new List<bool>();
        while (bag.TryDraw(out bool rewarded)) outcomes.Add(rewarded);
        return outcomes;
    }

    [Fact]
    public void TrimmingCutsOnlyTrailingFailuresAndZeroCountsGiveOneReward()
    {
        for (int seed = 0; seed < 50; seed++)
        {
            // Equal seeds give equal shuffles, so the trimmed bag must match the whole bag cut
            // just after its last reward. The untrimmed bag always holds exactly 2 rewards and 4
            // failures.
            var whole = Draw(new ShrineChanceBag(2, 4, new(new System.Random(seed), Trim: false)));
            var trimmed = Draw(new ShrineChanceBag(2, 4, new(new System.Random(seed), Trim: true)));
            Assert.Equal(whole.Take(whole.LastIndexOf(true) + 1), trimmed);
            Assert.Equal((2, 4), (whole.Count(o => o), whole.Count(o => !o)));
        }
        // Zero rewards and zero failures still yield a single reward, and 50 rewards give only 20
        // draws.
        Assert.Equal([true], Draw(new ShrineChanceBag(0, 0, new(Trim: true))));
        Assert.Equal(20, Draw(new ShrineChanceBag(50, 0)).Count);
    }

    /// <summary>Every bag a new market hands out, with the outcomes drawn from each, until it has none.</summary>
    private static List<List<bool>> DrawMarket(BagGenModeKey mode, int bagCount, bool onlyTrimLastBag, int rewards = 1, int failures = 3)
    {
        var market = new GameObject("Shrine").AddComponent<ShrineChanceBagMarket>();
        var bags = new List<List<bool>>();
        ShrineChanceBag last = null;
        // The 200-draw cap ends markets that never run out. A bag object different from the
        // previous one starts a new inner list.
        for (int i = 0; i < 200 && market.TryGetUsableBag(rewards, failures, mode, bagCount, onlyTrimLastBag, out var bag) && bag.TryDraw(out bool rewarded); i++)
        {
            if (bag != last) bags.Add([]);
            bags[^1].Add(rewarded);
            last = bag;
        }
        return bags;
    }

    [Fact]
    public void TheMarketHandsOutBagsByModeAndTrimsTheLastOrEvery()
    {
        for (int i = 0; i < 20; i++)
        {
            // In Exact mode with three bags and only the last one trimmed, the first two bags keep
            // all 1 + 3 = 4 outcomes.
            var exact = DrawMarket(BagGenModeKey.Exact, 3, onlyTrimLastBag: true);
            Assert.Equal(3, exact.Count);
            Assert.All(exact.Take(2), bag => Assert.Equal(4, bag.Count));
            Assert.True(exact[2].Last());
            Assert.All(DrawMarket(BagGenModeKey.Exact, 3, onlyTrimLastBag: false), bag => Assert.True(bag.Last()));
            // Random mode hands out between one and three bags.
            Assert.InRange(DrawMarket(BagGenModeKey.Random, 3, onlyTrimLastBag: true).Count, 1, 3);
        }
        // Infinite mode never runs out, so the loop stops at its 200-draw cap.
        Assert.Equal(200, DrawMarket(BagGenModeKey.Infinite, 1, onlyTrimLastBag: true).Sum(bag => bag.Count));

        using var game = new Game();
        Plugin.BagGenMode.Value = BagGenModeKey.Infinite;
        // In the game, an Infinite-mode shrine gives 30 outcomes from BuyUntilClosed.
        Assert.Equal(30, Game.BuyUntilClosed(game.NewShrine()).Count);
    }

    [Fact]
    public void OnAClientOrWhenDisabledShrinesWeightsAndCostsStayVanilla()
    {
        using var game = new Game();
        Plugin.CreditsFactor.Value = 1.5f;
        Plugin.WeightFactor.Value = 2f;
        // Both a non-server world and a disabled plugin must leave everything vanilla. The server
        // flag is restored after each case.
        foreach (var off in new Action[] { () => NetworkServer.active = false, () => Plugin.Enabled.Value = false })
        {
            off();
            game.AssertShrinesWeightsAndCostsAreVanilla();
            NetworkServer.active = true;
        }
    }

    [Fact]
    public void ACardPoolWithoutTheShrineLogsAWarningAndKeepsItsWeights()
    {
        using var game = new Game();
        Plugin.WeightFactor.Value = 2f;
        var log = new StringWriter();
        var console = Console.Out;
        // Console output is captured to catch the warning, and the finally block restores it even
        // if the assertion fails.
        Console.SetOut(log);
        try
        {
            var selection = game.NewDirector(withShrine: false).GenerateInteractableCardSelection();
            // The single remaining card keeps its weight of 6 despite the factor of 2.
            Assert.Equal((1, 6f), (selection.Count, selection.GetChoice(0).weight));
        }
        finally { Console.SetOut(console); }
        Assert.Contains("Couldn't apply Shrine of Chance Spawn Card weight factor", log.ToString());
    }

    [Fact]
    public void AnInvalidEnumValueClampsToTheFirstAcceptableOne()
    {
        // Clamp maps a value outside the acceptable set to the first acceptable value. Exact is
        // not among Random and Infinite, so it becomes Random, and the undefined value 7 becomes
        // Exact.
        Assert.Equal(BagGenModeKey.Random, new AcceptableValueEnum<BagGenModeKey>(BagGenModeKey.Random, BagGenModeKey.Infinite).Clamp(BagGenModeKey.Exact));
        Assert.Equal(BagGenModeKey.Exact, BagGenMode.Constraint.Clamp((BagGenModeKey)7));
    }
}
