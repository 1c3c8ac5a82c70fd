using System;
using System.Linq;
using ShrineBag.Settings;

namespace ShrineBag;

/// <summary>
/// A finite, shuffled bag of shrine outcomes.
/// </summary>
internal sealed class ShrineChanceBag
{
    /// <summary>
    /// Slots at or before _nextIndex are already drawn; true is a reward, false a failure.
    /// </summary>
    private readonly bool[] _outcomes;
    private int _nextIndex;
    
    /// <summary>
    /// Size counts the draws left, while Capacity counts all slots including the drawn ones.
    /// </summary>
    public bool IsDepleted => _nextIndex >= _outcomes.Length;
    public int Size => _outcomes.Length - _nextIndex;
    public int Capacity => _outcomes.Length;
    
    public ShrineChanceBag(int configuredRewardCount, int configuredFailureCount, ShrineChanceBagConfig config = null)
    {
        // Counts are clamped first, so the bag size follows the setting limits rather than the raw
        // arguments.
        var rewardCount = ModSettings.RewardCount.Constraint.Clamp(configuredRewardCount);
        var failureCount = ModSettings.FailureCount.Constraint.Clamp(configuredFailureCount);
        
        var allOutcomes = GenerateOutcomes(rewardCount, failureCount);
        // With no shared generator each bag gets its own new Random.
        ShuffleOutcomes(allOutcomes, config?.RNG ?? new Random());
        // Trimming runs after the shuffle because which failures sit at the end is only known once
        // the order is fixed.
        if (config is { Trim: true })
            TrimOutcomesEnd(ref allOutcomes);

        _outcomes = allOutcomes;
    }
    
    public bool TryDraw(out bool rewarded)
    {
        if (IsDepleted)
        {
            // Let the caller know this bag doesn't contain more draws.
            rewarded = false;
            return false;
        }

        // The post-increment makes each slot drawable only once.
        rewarded = _outcomes[_nextIndex++];
        return true;
    }
    
    /// <summary>
    /// Sets up the bag's outcomes. <c>true</c> means a reward, <c>false</c> a failure.
    /// </summary>
    private static bool[] GenerateOutcomes(int rewards, int failures)
    {
        var count = rewards + failures;
        // With zero rewards and zero failures the bag still gets one slot, so a shrine always has
        // at least one draw.
        if (count == 0)
        {
            // Zero-length bags get a single reward.
            return [true];
        }

        var outcomes = new bool[count];
        // Rewards go first and failures are left as false; the order only stops mattering after
        // the shuffle.
        for (var i = 0; i < rewards; i++)
        {
            outcomes[i] = true;
        }
        return outcomes;
    }
    
    /// <summary>
    /// Fisher-Yates shuffle.
    /// </summary>
    private static void ShuffleOutcomes(bool[] outcomes, Random rng)
    {
        // Each position swaps with a random index from 0 to j inclusive, which gives every order
        // the same chance.
        for (var j = outcomes.Length - 1; j > 0; j--)
        {
            var k = rng.Next(j + 1);
            (outcomes[j], outcomes[k]) = (outcomes[k], outcomes[j]);
        }
    }

    /// <summary>
    /// Slices down the provided array of outcomes to remove leftover entries at the end.
    /// </summary>
    private static void TrimOutcomesEnd(ref bool[] outcomes)
    {
        var lastRewardedIndex = outcomes.Length - 1; // Start by assuming the last one was rewarded.
        // The loop stops at index 0, so a bag made only of failures keeps its first entry instead
        // of becoming empty.
        while (lastRewardedIndex > 0 && !outcomes[lastRewardedIndex])
        {
            lastRewardedIndex--;
        }

        // For example, [1, 0, 1, 0, 0] has its last reward at index 2, so the trimmed bag holds 3
        // entries.
        var trimmedOutcomes = new bool[lastRewardedIndex + 1];
        for (var i = 0; i <= lastRewardedIndex; i++)
        {
            trimmedOutcomes[i] = outcomes[i];
        }
        outcomes = trimmedOutcomes;
    }

    /// <param name="RNG">A custom random number generator to use instead of the default one.</param>
    /// <param name="Trim">
    /// Whether to remove the end-of-array rejections from the outcomes to speed up purchases.
    /// <br/>
    /// For example:
    /// <c>
    /// [1, 1, 0, 0, 1, 1, 1, 0]
    /// </c>
    /// to:
    /// <c>
    /// [1, 1, 0, 0, 1, 1, 1]
    /// </c>
    /// it does not however trim scenarios like:
    /// <c>
    /// [0, 1]
    /// </c>
    /// since the <c>false</c> is on the inside, not the end.
    /// </param>
    public record ShrineChanceBagConfig(Random RNG = null, bool Trim = false);
}
