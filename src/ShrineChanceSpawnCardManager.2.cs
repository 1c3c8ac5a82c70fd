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
    
    private int originalCreditCost;
    private InteractableSpawnCard spawnCard;
    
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
        spawnCard.directorCreditCost = (int)MathF.Round(originalCreditCost * factor);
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
        spawnCard.directorCreditCost = originalCreditCost;
    }

    private void Initialize()
    {
        var interactableSpawnCard = Addressables.LoadAssetAsync<InteractableSpawnCard>("RoR2/Base/ShrineChance/iscShrineChance.asset").WaitForCompletion()
                                    ?? throw new InvalidOperationException("Failed to load Shrine of Chance InteractableSpawnCard.");
        // The cost is recorded once at load so later factors always scale from it and don't pile
        // up.
        originalCreditCost = interactableSpawnCard.directorCreditCost;
        spawnCard = interactableSpawnCard;
        initialized = true;
    }
    
    private int FindCardChoice(WeightedSelection<DirectorCard> directorWeights, out WeightedSelection<DirectorCard>.ChoiceInfo choice)
    {
        for (var i = 0; i < directorWeights.Count; i++)
        {
            var choiceInfo = directorWeights.GetChoice(i);
            // The card is matched by reference to the loaded asset.
            if (choiceInfo.value.spawnCard == spawnCard)
            {
                choice = choiceInfo;
                return i;
            }
        }
        // This throws when the shrine card isn't in the selection.
        throw new InvalidOperationException("Failed to find the ChoiceInfo associated to this manager's Spawn Card within the supplied WeightedSelection.");
    }
}
