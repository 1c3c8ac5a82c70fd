using System;
using ShrineBag.Settings;
using UnityEngine;

namespace ShrineBag
{
    /// <summary>
    /// Manages access to a single ShrineChanceBag instance as well as keeping track if it's run out of "rerolls".
    /// </summary>
    internal sealed class ShrineChanceBagMarket : MonoBehaviour
    {
        /// <summary>
        /// This stays null until Initialize. Initialize always creates a first bag, because
        /// IsDepleted is false while initialized is false.
        /// </summary>
        private ShrineChanceBag? currentBag;
        private int usedBags;

        private int totalBags;
        private bool infinite;

        private bool onlyTrimLastBag;

        /// <summary>
        /// Depletion needs initialization, a finite mode, an empty current bag and every allowed
        /// bag already used.
        /// </summary>
        public bool IsDepleted => initialized && !infinite && currentBag.IsDepleted && !(usedBags < totalBags);

        private bool initialized;
        private System.Random? rng = null;

        private void Initialize(int configuredBagRewardCount, int configuredBagFailureCount, ModSettings.BagGenModeKey configuredBagGenMode, int configuredBagGenCount, bool onlyTrimLastBag)
        {
            ModSettings.BagGenModeKey bagGenMode = ModSettings.BagGenMode.Constraint.Clamp(configuredBagGenMode);
            int bagGenCount = ModSettings.BagGenCount.Constraint.Clamp(configuredBagGenCount);

            const int rngSeedRandomSalt = 397;//completely arbitrary but fun and good :)
            // The tick count is mixed with the instance id so that shrines set up in the same tick
            // get different sequences.
            rng = new(Environment.TickCount * rngSeedRandomSalt ^ GetInstanceID());//add some entropy

            usedBags = 0;

            // Random mode picks between 1 and bagGenCount inclusive. Infinite mode never reads
            // totalBags.
            totalBags = bagGenMode switch {
                ModSettings.BagGenModeKey.Exact => bagGenCount,
                ModSettings.BagGenModeKey.Random => rng.Next(1, bagGenCount + 1),
                ModSettings.BagGenModeKey.Infinite or _ => -1
            };

            this.onlyTrimLastBag = onlyTrimLastBag;

            infinite = bagGenMode is ModSettings.BagGenModeKey.Infinite;
            TryCreateBag(configuredBagRewardCount, configuredBagFailureCount);

            initialized = true;
        }

        /// <summary>
        /// Attempts to produce a usable bag instance.
        /// <br/>A non-depleted stored bag; or, if the source crate is allowed to roll more bags, a fresh one.
        /// </summary>
        public bool TryGetUsableBag(int configuredBagRewardCount, int configuredBagFailureCount, ModSettings.BagGenModeKey bagGenMode, int bagGenCount, bool onlyTrimLastBag, out ShrineChanceBag? bag)
        {
            // Settings are applied only on the first call. Later calls keep the first mode, bag
            // count and trim flag.
            if (!initialized) Initialize(configuredBagRewardCount, configuredBagFailureCount, bagGenMode, bagGenCount, onlyTrimLastBag);

            //Roll for a new bag when the stored one is depleted, and this is allowed
            if (currentBag.IsDepleted && !TryCreateBag(configuredBagRewardCount, configuredBagFailureCount))
            {
                bag = default;
                return false;
            }

            bag = currentBag;
            return true;
        }

        private bool TryCreateBag(int configuredBagRewardCount, int configuredBagFailureCount)
        {
            if (IsDepleted) return false;

            usedBags++;
            // Every bag is trimmed unless onlyTrimLastBag is set. If it is, only the bag where
            // usedBags reaches totalBags is trimmed, and never in infinite mode. Example: with 3
            // bags, only the third is trimmed.
            bool trim = !onlyTrimLastBag || (!infinite && !(usedBags < totalBags));
            // The market's single rng is shared, so successive bags of one shrine continue one
            // random sequence.
            currentBag = new(configuredBagRewardCount, configuredBagFailureCount, new(RNG: rng!, Trim: trim));
            return true;
        }
    }
}
