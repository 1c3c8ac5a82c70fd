/*
 * This per-shrine component hands out ShrineChanceBags one after another and replaces the current
 * bag once it is drained, up to a total chosen by the generation mode. Mode, count and trimming
 * are read on the first TryGetUsableBag and stay fixed afterwards. All bags share one seeded RNG.
 */
using System;
using ShrineBag.Settings;
using UnityEngine;

namespace ShrineBag;

/// <summary>
/// Keeps track of multiple <see cref="ShrineChanceBag"/>s owned by a Shrine of Chance object.
/// </summary>
internal sealed class ShrineChanceBagMarket : MonoBehaviour
{
    private ShrineChanceBag currentBag;
    /// <summary>
    /// Counts bags created so far, including the current one.
    /// </summary>
    private int usedBags;
    
    /// <summary>
    /// Set to -1 in Infinite mode, where the infinite flag makes the total irrelevant.
    /// </summary>
    private int totalBags;
    private bool infinite;
    
    private bool onlyTrimLastBag;

    private bool initialized;
    
    private System.Random rng;
    
    private void Initialize(
        int configuredBagRewardCount,
        int configuredBagFailureCount,
        ModSettings.BagGenModeKey configuredBagGenMode,
        int configuredBagGenCount,
        bool onlyTrimLastBag
    )
    {
        var bagGenMode = ModSettings.BagGenMode.Constraint.Clamp(configuredBagGenMode);
        var bagGenCount = ModSettings.BagGenCount.Constraint.Clamp(configuredBagGenCount);
        
        #pragma warning disable S2245
        const int rngSeedRandomSalt = 397;
        // Multiplication binds before XOR. Mixing the tick count with the instance ID gives
        // shrines initialized in the same tick different sequences.
        this.rng = new System.Random(Environment.TickCount * rngSeedRandomSalt ^ GetInstanceID());
        #pragma warning restore S2245
        
        usedBags = 0;
        totalBags = bagGenMode switch
        {
            ModSettings.BagGenModeKey.Exact => bagGenCount,
            ModSettings.BagGenModeKey.Random => rng.Next(1, bagGenCount + 1),
            _ => -1
        };
        this.onlyTrimLastBag = onlyTrimLastBag;

        infinite = bagGenMode == ModSettings.BagGenModeKey.Infinite;
        
        // The first bag is created at once so currentBag is non-null before IsDepleted or
        // TryGetUsableBag reads it.
        TryCreateBag(configuredBagRewardCount, configuredBagFailureCount);
        initialized = true;
    }
    
    /// <summary>
    /// Returns the current <see cref="ShrineChanceBag"/>, or creates a new one if it's finished / not initialized,
    /// or returns whether it was not possible to create a usable bag.
    /// </summary>
    public bool TryGetUsableBag(
        int configuredBagRewardCount,
        int configuredBagFailureCount,
        ModSettings.BagGenModeKey bagGenMode,
        int bagGenCount,
        bool onlyTrimLastBag,
        out ShrineChanceBag bag
    )
    {
        if (!initialized)
        {
            Initialize(configuredBagRewardCount, configuredBagFailureCount, bagGenMode, bagGenCount, onlyTrimLastBag);
        }
        if (currentBag.IsDepleted && !TryCreateBag(configuredBagRewardCount, configuredBagFailureCount))
        {
            bag = null;
            return false;
        }
        bag = currentBag;
        return true;
    }

    private bool TryCreateBag(int configuredBagRewardCount, int configuredBagFailureCount)
    {
        if (IsDepleted)
        {
            return false;
        }

        usedBags++;
        // && binds before ||. Every bag is trimmed unless onlyTrimLastBag is set; then, with 3
        // bags in total, only the third is trimmed, and infinite runs are never trimmed.
        var trimBag = !onlyTrimLastBag || !infinite && usedBags >= totalBags;
        currentBag = new ShrineChanceBag(configuredBagRewardCount, configuredBagFailureCount, new ShrineChanceBag.ShrineChanceBagConfig(rng, trimBag));
        return true;
    }

    /// <summary>
    /// True only after the final bag of a finite run is drained; an infinite market never depletes.
    /// </summary>
    public bool IsDepleted => initialized && !infinite && currentBag.IsDepleted && usedBags >= totalBags;
}
