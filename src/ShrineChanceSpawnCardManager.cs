using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using RoR2;
using ShrineBag.Settings;
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace ShrineBag
{
    /// <summary>
    /// Handles certain modifications to the instance held by the game's assets file of Shrine of Chance's Spawn Card.
    /// </summary>
    internal sealed class ShrineChanceSpawnCardManager : MonoBehaviour
    {
        /// <summary>
        /// The cost is captured once at load, so every factor applies to the base cost and factors
        /// never compound.
        /// </summary>
        private record SpawnCardWithOriginalCost(InteractableSpawnCard SpawnCard, int OriginalCost);

        private bool initialized = false;
        public bool Initialized => initialized;
        [SuppressMessage("Style", "IDE1006:Naming rule violation", Justification = "Used internally.")]
        private SpawnCardWithOriginalCost[] spawnCardVariants;//xzibit_yo_dawg_with_tint_jpg

        /// <summary>
        /// All three variants are scaled and reset together.
        /// </summary>
        private static readonly string[] SHRINE_CHANCE_ASSET_VARIANT_PATHS = [
            "RoR2/Base/ShrineChance/iscShrineChance.asset",
            "RoR2/Base/ShrineChance/iscShrineChanceSnowy.asset",
            "RoR2/Base/ShrineChance/iscShrineChanceSandy.asset"
        ];

        /// <summary>
        /// The assets are shared beyond this object, so their costs are restored when it goes away.
        /// </summary>
        public void OnDestroy() { if (Initialized) ResetCreditCost(); }


        public void ApplyCreditCostFactor(float configuredFactor)
        {
            if (!initialized) Initialize();
            float factor = ModSettings.CreditsFactor.Constraint.Clamp(configuredFactor);
            foreach (var v in spawnCardVariants)
            {
                // MathF.Round rounds halves to even. Example: 20 × 1.5 gives 30. Example: 20 ×
                // 0.125 = 2.5 gives 2.
                v.SpawnCard.directorCreditCost = (int)MathF.Round(v.OriginalCost * factor); //alternative: C*x+0.5
            }
        }

        public void ApplyWeightFactor(WeightedSelection<DirectorCard> directorWeights, float configuredFactor)
        {
            if (!initialized) Initialize();
            int choiceIndex = FindShrineChanceCardChoice(directorWeights, out var choice);
            float factor = ModSettings.WeightFactor.Constraint.Clamp(configuredFactor);
            // Only this selection's weight changes. Example: weight 2 with factor 0.5 becomes 1.
            directorWeights.ModifyChoiceWeight(choiceIndex, choice.weight * factor);
        }

        internal void ResetCreditCost()
        {
            if (!initialized) Initialize();
            foreach (var v in spawnCardVariants)
            {
                v.SpawnCard.directorCreditCost = v.OriginalCost;
            }
        }

        private void Initialize()
        {
            // Loading blocks until complete. A null asset throws before initialized is set, so the
            // next call tries again.
            spawnCardVariants = SHRINE_CHANCE_ASSET_VARIANT_PATHS
                .Select(assetVariantPath => Addressables.LoadAssetAsync<InteractableSpawnCard>(assetVariantPath).WaitForCompletion() ?? throw new InvalidOperationException($"Failed to load Shrine of Chance variant {nameof(InteractableSpawnCard)} asset from path: {assetVariantPath}."))
                .Select(v => new SpawnCardWithOriginalCost(v, v.directorCreditCost))
                .ToArray();
            initialized = true;
        }

        private int FindShrineChanceCardChoice(WeightedSelection<DirectorCard> directorWeights, out WeightedSelection<DirectorCard>.ChoiceInfo choice)
        { //this method basically finds this (Shrine of Chance's card), but not as a hardcoded value
            //iterating lists inside nested loops can be slow, but I doubt the issue is large or frequent enough to justify a more complex solution
            for (int i = 0; i < directorWeights.Count; i++)
            {
                var candidateChoice = directorWeights.GetChoice(i);
                // The match is by reference against the loaded assets. If nothing matches, the
                // throw below reaches the caller.
                if (spawnCardVariants.Any(sc => candidateChoice.value.spawnCard == sc.SpawnCard))
                { //.value.spawnCard is the same as scene variants' .spawnCard, not the runtime Spawn Cards'
                    choice = candidateChoice;
                    return i;
                }
            }
            throw new InvalidOperationException($"Failed to find the {nameof(WeightedSelection<DirectorCard>.ChoiceInfo)} associated to this manager's Spawn Card within the supplied {nameof(WeightedSelection<DirectorCard>)}.\nthis.{nameof(spawnCardVariants)}[.{nameof(SpawnCardWithOriginalCost.SpawnCard)}]=\n{string.Join("\n", spawnCardVariants.Select(v => v.SpawnCard))}");
        }
    }
}
