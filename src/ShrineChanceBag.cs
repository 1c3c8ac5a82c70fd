using System;
using System.Linq;
using ShrineBag.Settings;

namespace ShrineBag
{
    /// <summary>
    /// Represents a bag of outcomes for completing a Shrine of Chance.
    /// <list type="bullet">
    /// <item><c>True</c> signifies a reward.</item>
    /// <item><c>False</c> signifies a "failure".</item>
    /// </list>
    /// </summary>
    internal sealed class ShrineChanceBag
    {
        /// <summary>
        /// RNG and Trim are both optional. Without an RNG, each bag gets a new System.Random (see
        /// the constructor). Trim defaults to false, which keeps every outcome.
        /// </summary>
        public record ShrineChanceBagConfig(System.Random? RNG = null, bool Trim = false);

        private readonly bool[] outcomes;
        private int nextIndex;
        /// <summary>
        /// nextIndex only ever grows, by one per successful draw, so a depleted bag stays depleted.
        /// </summary>
        public bool IsDepleted => nextIndex >= outcomes.Length;
        /// <summary>Amount of rewards and failures in this bag.</summary>
        public int Size => outcomes.Length - nextIndex;
        /// <summary>Amound of rewards and failures before this bag was used and had outcomes drawn from it.</summary>
        public int Capacity => outcomes.Length;

        public ShrineChanceBag(int configuredRewardCount, int configuredFailureCount, ShrineChanceBagConfig? config = null)
        {
            // Counts are clamped by the settings' constraints, so out-of-range config values never
            // reach GenerateOutcomes.
            int rewards = ModSettings.RewardCount.Constraint.Clamp(configuredRewardCount);
            int failures = ModSettings.FailureCount.Constraint.Clamp(configuredFailureCount);

            bool[] outcomes = GenerateOutcomes(rewards, failures);

            // Shuffling must happen before trimming. The unshuffled array has all rewards first,
            // so trimming it would cut off every failure.
            ShuffleOutcomes(outcomes, config?.RNG ?? new());

            //NOTE: this may cause the bag to not be "full" (eg contains the default configured amount of outcomes)
            if (config is { Trim: true }) TrimOutcomesEnd(ref outcomes);

            this.outcomes = outcomes;
        }

        /// <summary>
        /// Draws the next outcome from this bag, if any remains.
        /// <list type="bullet">
        /// <item><c>True</c> signifies a reward.</item>
        /// <item><c>False</c> signifies a "failure".</item>
        /// </list>
        /// </summary>
        /// <param name="rewarded">The drawn outcome</param>
        public bool TryDraw(out bool rewarded)
        {
            // A depleted bag reports false, and rewarded is left as false.
            if (IsDepleted)
            {
                rewarded = default;
                return false;
            }
            else
            {
                rewarded = outcomes[nextIndex++];
                return true;
            }
        }

        /// <summary>
        /// Shrine outcomes are always ordered, rewards first then failures.
        /// </summary>
        private static bool[] GenerateOutcomes(int rewards, int failures)
        {
            int count = rewards + failures;//can be 0
            // An all-zero configuration yields a single reward, so a bag is never empty. For
            // example, 0 rewards and 0 failures gives [true].
            if (count == 0) return [true];

            bool[] result = new bool[count];
            // Slots after the rewards keep the default false, so they become the failures. For
            // example, 2 rewards and 3 failures gives [T,T,F,F,F].
            for (int i = 0; i < rewards; i++) result[i] = true;
            return result;
        }

        /// <summary>
        /// Reorders the array using the Fisher-Yates/Knuth/Durstenfeld shuffle algorithm.
        /// </summary>
        /// <remarks>https://en.wikipedia.org/wiki/Fisher–Yates_shuffle</remarks>
        /// <remarks>https://stackoverflow.com/a/5915371/16766126</remarks>
        private static void ShuffleOutcomes(bool[] outcomes, Random rng)
        {
            for (int i = outcomes.Length - 1; i > 0; i--)
            {
                // j can equal i, so an element may stay in place. Excluding i here would skew the
                // shuffle.
                int j = rng.Next(i + 1);
                //swap
                (outcomes[j], outcomes[i]) = (outcomes[i], outcomes[j]);
            }
        }

        /// <summary>
        /// Truncates trailing "failures", keeping at least one outcome.
        /// </summary>
        private static void TrimOutcomesEnd(ref bool[] outcomes)
        {
            // This is true while the index is above 0 and points at a failure. Index 0 is never
            // examined, so at least one outcome remains.
            static bool IsOverTrailingFailure(int index, bool[] outcomes)
                => index > 0 && !outcomes[index];
            // Example: [F,T,F,F] steps 3→2→1, stops at T, and becomes [F,T]. Example: [F,F,F]
            // stops at 0 and becomes [F].
            int trimmedLen = outcomes.Length - 1;
            while (IsOverTrailingFailure(trimmedLen, outcomes)) trimmedLen--;

            bool[] result = new bool[trimmedLen + 1];
            for (int i = 0; i <= trimmedLen; i++) result[i] = outcomes[i];
            outcomes = result;
        }
    }
}
