using System;
using RoR2;
using ShrineBag.Settings;
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace ShrineBag;

/// <summary>
/// Manages the spawning information relevant to the Shrine of Chance object.
/// </summary>
internal sealed class ShrineChanceSpawnCardManager : MonoBehaviour
{
    private bool initialized;
    
    // The snowy and sandy variants stand in for the base card on some stages, so all three are handled.
    private static readonly string[] SpawnCardPaths =
    [
        "RoR2/Base/ShrineChance/iscShrineChance.asset",
        "RoR2/Base/ShrineChance/iscShrineChanceSnowy.asset",
        "RoR2/Base/ShrineChance/iscShrineChanceSandy.asset"
    ];
    
    private int[] originalCreditCosts;
    private InteractableSpawnCard[] spawnCards;
    
    public bool Initialized => initialized;
    
    public void OnDestroy()
    {
        // The card asset outlives this component, so its original cost is restored when the
        // component is destroyed.
        if (Initialized)
        {
            ResetCreditCost();
        }
    }
    
    public void ApplyCreditCostFactor(float configuredFactor)
    {
        if (!initialized)
        {
            Initialize();
        }
        var factor = ModSettings.CreditsFactor.Constraint.Clamp(configuredFactor);
        // For example, a cost of 20 with a factor of 1.5 rounds to 30.
        for (var i = 0; i < spawnCards.Length; i++)
        {
            spawnCards[i].directorCreditCost = (int)MathF.Round(originalCreditCosts[i] * factor);
        }
    }
    
    public void ApplyWeightFactor(WeightedSelection<DirectorCard> directorWeights, float configuredFactor)
    {
        if (!initialized)
        {
            Initialize();
        }
        
        var cardIndex = FindCardChoice(directorWeights, out var choice);   
        var factor = ModSettings.WeightFactor.Constraint.Clamp(configuredFactor);
        // The weight is scaled from the current weight, so calling this twice on the same
        // selection multiplies it twice.
        directorWeights.ModifyChoiceWeight(cardIndex, choice.weight * factor);
    }

    internal void ResetCreditCost()
    {
        if (!initialized)
        {
            Initialize();
        }
        for (var i = 0; i < spawnCards.Length; i++)
        {
            spawnCards[i].directorCreditCost = originalCreditCosts[i];
        }
    }

    private void Initialize()
    {
        var interactableSpawnCards = Array.ConvertAll(SpawnCardPaths, path => Addressables.LoadAssetAsync<InteractableSpawnCard>(path).WaitForCompletion()
                                    ?? throw new InvalidOperationException($"Failed to load Shrine of Chance InteractableSpawnCard {path}."));
        // The costs are recorded once at load so later factors always scale from them and don't
        // pile up.
        originalCreditCosts = Array.ConvertAll(interactableSpawnCards, card => card.directorCreditCost);
        spawnCards = interactableSpawnCards;
        initialized = true;
    }
    
    private int FindCardChoice(WeightedSelection<DirectorCard> directorWeights, out WeightedSelection<DirectorCard>.ChoiceInfo choice)
    {
        for (var i = 0; i < directorWeights.Count; i++)
        {
            var choiceInfo = directorWeights.GetChoice(i);
            // The card is matched by reference to any of the loaded assets.
            if (Array.Exists(spawnCards, card => card == choiceInfo.value.spawnCard))
            {
                choice = choiceInfo;
                return i;
            }
        }
        // This throws when the shrine card isn't in the selection.
        throw new InvalidOperationException("Failed to find the ChoiceInfo associated to this manager's Spawn Card within the supplied WeightedSelection.");
    }
}
