// Stand-in for the game (namespace RoR2): the types the plug-in uses, plain vanilla bodies for the four hooked methods, and the game content the host registers.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Networking;

namespace RoR2
{
    public static class GameContent
    {
        /// <summary>Registers the Shrine of Chance prefab and its three spawn cards (cost 20 each) in Addressables.</summary>
        public static void Register()
        {
            var prefab = new GameObject("ShrineChance");
            prefab.AddComponent<ShrineChanceBehavior>();
            prefab.AddComponent<PurchaseInteraction>();
            Addressables.Register("RoR2/Base/ShrineChance/ShrineChance.prefab", prefab);
            foreach (var variant in new[] { "", "Snowy", "Sandy" })
                Addressables.Register($"RoR2/Base/ShrineChance/iscShrineChance{variant}.asset",
                    new InteractableSpawnCard { name = "iscShrineChance" + variant, prefab = prefab, directorCreditCost = 20 });
        }
    }

    public class Interactor : MonoBehaviour { }

    public class PurchaseInteraction : MonoBehaviour
    {
        public bool available = true;

        public void SetAvailable(bool newAvailable) => available = newAvailable;
    }

    public class ShrineChanceBehavior : MonoBehaviour
    {
        /// <summary>
        /// Unseeded and shared by all shrines here. In the game, each shrine seeds its own
        /// generator from the run's treasure generator.
        /// </summary>
        private static readonly System.Random rng = new();

        public float failureChance = 0.45f;
        public int maxPurchaseCount = 2;
        public int successfulPurchaseCount;

        public void AddShrineStack(Interactor activator) => On.RoR2.ShrineChanceBehavior.Chain(AddShrineStackVanilla)(this, activator);

        /// <summary>Succeeds when a roll in [0,1) beats the failure chance; the shrine closes at its purchase limit.</summary>
        private static void AddShrineStackVanilla(ShrineChanceBehavior self, Interactor activator)
        {
            // Here a success only counts. The game's version also drops an item, raises the price
            // and waits before the shrine can be used again.
            if (rng.NextDouble() <= self.failureChance) return;
            if (++self.successfulPurchaseCount >= self.maxPurchaseCount) self.GetComponent<PurchaseInteraction>().SetAvailable(false);
        }
    }

    public class SpawnCard : ScriptableObject
    {
        public GameObject prefab;
        public int directorCreditCost;
    }

    public class InteractableSpawnCard : SpawnCard { }

    public class DirectorCard
    {
        public SpawnCard spawnCard;
        public int selectionWeight;
    }

    public class WeightedSelection<T>
    {
        public struct ChoiceInfo
        {
            public T value;
            public float weight;
        }

        private readonly List<ChoiceInfo> choices = new();

        public int Count => choices.Count;
        public float totalWeight => choices.Sum(c => c.weight);

        public void AddChoice(T value, float weight) => choices.Add(new ChoiceInfo { value = value, weight = weight });
        public ChoiceInfo GetChoice(int i) => choices[i];
        public void ModifyChoiceWeight(int i, float newWeight) => choices[i] = new ChoiceInfo { value = choices[i].value, weight = newWeight };

        /// <summary>The choice at a point in [0,1) along the choices laid end to end by weight.</summary>
        public T Evaluate(float normalizedIndex)
        {
            float point = normalizedIndex * totalWeight;
            foreach (var choice in choices)
            {
                if (point < choice.weight) return choice.value;
                point -= choice.weight;
            }
            return choices[choices.Count - 1].value;
        }
    }

    public class SceneDirector : MonoBehaviour
    {
        public readonly System.Random rng = new();
        public int interactableCredit;
        /// <summary>The interactables this stage may spawn; set by the host.</summary>
        public List<DirectorCard> interactableCards = new();

        public WeightedSelection<DirectorCard> GenerateInteractableCardSelection() => On.RoR2.SceneDirector.Chain(GenerateInteractableCardSelectionVanilla)(this);

        public void PopulateScene() => On.RoR2.SceneDirector.Chain(PopulateSceneVanilla)(this);

        private static WeightedSelection<DirectorCard> GenerateInteractableCardSelectionVanilla(SceneDirector self)
        {
            var selection = new WeightedSelection<DirectorCard>();
            foreach (var card in self.interactableCards) selection.AddChoice(card, card.selectionWeight);
            return selection;
        }

        /// <summary>Spends the interactable credit on cards picked by weight, while the picked card's cost fits.</summary>
        private static void PopulateSceneVanilla(SceneDirector self)
        {
            var selection = self.GenerateInteractableCardSelection();
            int credit = self.interactableCredit;
            while (selection.Count > 0)
            {
                var spawnCard = selection.Evaluate((float)self.rng.NextDouble()).spawnCard;
                if (spawnCard.directorCreditCost > credit) break;
                credit -= spawnCard.directorCreditCost;
                // Positions are random in a square here, whereas the game places interactables on
                // its node graph.
                var position = new Vector3(self.rng.Next(-50, 51), 0, self.rng.Next(-50, 51));
                NetworkServer.Spawn(Object.Instantiate(spawnCard.prefab, position, Quaternion.identity));
            }
        }
    }

    public class CharacterBody : MonoBehaviour
    {
        public bool isPlayerControlled;
        public Vector3 corePosition => transform.position;
    }

    public class VehicleSeat : MonoBehaviour
    {
        public CharacterBody currentPassengerBody;

        public void OnPassengerExit(GameObject passenger) => On.RoR2.VehicleSeat.Chain(OnPassengerExitVanilla)(this, passenger);

        private static void OnPassengerExitVanilla(VehicleSeat self, GameObject passenger) => self.currentPassengerBody = null;
    }

    public class Run : MonoBehaviour
    {
        public static Run instance { get; private set; }
        public int stageClearCount;

        private void Awake() => instance = this;
        private void OnDestroy() => instance = instance == this ? null : instance;
    }

    public class PlayerCharacterMasterController : MonoBehaviour
    {
        public static readonly List<PlayerCharacterMasterController> instances = new();
        public CharacterBody body;

        private void Awake() => instances.Add(this);
        private void OnDestroy() => instances.Remove(this);
    }
}
