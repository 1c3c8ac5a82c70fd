// Plays the host's part: loads the plug-in as the mod loader does, then plays a first stage as the game would.
using System;
using System.Collections.Generic;
using System.Linq;
using BepInEx;
using BepInEx.Bootstrap;
using RiskOfOptions;
using RiskOfOptions.OptionConfigs;
using RoR2;
using ShrineBag;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Networking;

Console.WriteLine("== 1. The mod loader loads the plug-in ==");
// Set before the plug-in component exists, because BaseUnityPlugin's constructor builds the config
// file path from Paths.ConfigPath and reads that file at once.
Paths.ConfigPath = System.IO.Path.Combine(Environment.CurrentDirectory, "BepInEx", "config");
// Entered ahead of AddComponent, whose Awake runs inside that call, so a lookup of this GUID in
// PluginInfos during loading already finds it.
Chainloader.PluginInfos["com.rune580.riskofoptions"] = new BepInEx.PluginInfo { Metadata = new BepInPlugin("com.rune580.riskofoptions", "Risk Of Options", "2.8.2") };
var pluginObject = new GameObject("ShrineBag");
pluginObject.AddComponent<Plugin>();
Console.WriteLine($"Config: {Paths.ConfigPath}/com.solnoto.shrinebag.cfg");
Console.WriteLine($"Options menu: {ModSettingsManager.Description}");
Console.WriteLine($"Icon: {ModSettingsManager.Icon?.rect.width}x{ModSettingsManager.Icon?.rect.height}");
foreach (var option in ModSettingsManager.Options)
{
    // StepSliderConfig derives from SliderConfig, so its arm has to come first: after the
    // SliderConfig arm it would be subsumed and fail to compile. Check boxes and choices print no
    // details.
    string details = option.Config switch
    {
        IntSliderConfig c => $"{c.min} to {c.max}, format {c.formatString}",
        StepSliderConfig c => $"{c.min} to {c.max}, step {c.increment}, format {c.FormatString}",
        SliderConfig c => $"{c.min} to {c.max}, format {c.FormatString}",
        _ => ""
    };
    Console.WriteLine($"  {option.GetType().Name,-16} {option.Entry.Key,-24} {details}");
}

Console.WriteLine();
Console.WriteLine("== 2. The game populates the first stage ==");
// Must come before the shrine card is loaded below, since a key that was never registered makes
// WaitForCompletion return null.
GameContent.Register();
NetworkServer.active = true;
new GameObject("Run").AddComponent<Run>().stageClearCount = 0;
var playerObject = new GameObject("Player");
playerObject.transform.position = new Vector3(10, 0, 5);
var player = playerObject.AddComponent<CharacterBody>();
player.isPlayerControlled = true;
var interactor = playerObject.AddComponent<Interactor>();
new GameObject("PlayerMaster").AddComponent<PlayerCharacterMasterController>().body = player;
var seat = new GameObject("SurvivorPod").AddComponent<VehicleSeat>();
seat.currentPassengerBody = player;

var shrineCard = Addressables.LoadAssetAsync<InteractableSpawnCard>("RoR2/Base/ShrineChance/iscShrineChance.asset").WaitForCompletion();
var chestCard = new InteractableSpawnCard { name = "iscChest1", prefab = new GameObject("Chest1"), directorCreditCost = 15 };
var directorObject = new GameObject("SceneDirector");
var director = directorObject.AddComponent<SceneDirector>();
director.interactableCredit = 120;
// In vanilla, a random point below 0.4 of the total weight (4 of 10) picks the shrine, and any
// other point picks the chest. With 120 credit, shrines at 20 and chests at 15, filling stops at
// the first pick that costs more than what is left. For example, five shrines and one chest leave
// 5.
director.interactableCards = [new DirectorCard { spawnCard = shrineCard, selectionWeight = 4 }, new DirectorCard { spawnCard = chestCard, selectionWeight = 6 }];
director.PopulateScene();
// A fresh selection built through the same hook chain, so it shows the weights that PopulateScene
// drew from.
var selection = director.GenerateInteractableCardSelection();
for (int i = 0; i < selection.Count; i++)
    Console.WriteLine($"Selection: {selection.GetChoice(i).value.spawnCard.name} weight {selection.GetChoice(i).weight}");
// The vanilla director spends a local copy, so interactableCredit still reads 120 unless a hook
// changed the field.
Console.WriteLine($"Shrine of Chance credit cost: {shrineCard.directorCreditCost} (credit {director.interactableCredit})");
foreach (var spawned in NetworkServer.spawned)
    Console.WriteLine($"Spawned {spawned.name} at {spawned.transform.position}");

Console.WriteLine();
Console.WriteLine("== 3. The player leaves the drop pod ==");
// spawned only grows, in order, so skipping this many entries leaves just the objects spawned
// while the player exits.
int spawnedBefore = NetworkServer.spawned.Count;
seat.OnPassengerExit(playerObject);
var council = NetworkServer.spawned.Skip(spawnedBefore).ToList();
foreach (var member in council)
    Console.WriteLine($"Council shrine at {member.transform.position}, {Vector3.Distance(member.transform.position, player.corePosition):0.00} from the player");
if (council.Count == 0) Console.WriteLine("No council spawned.");

Console.WriteLine();
Console.WriteLine("== 4. The player buys every Shrine of Chance ==");
// Clones hold copies of the prefab's components, so every spawned shrine has a
// ShrineChanceBehavior. Chests have none and are filtered out.
foreach (var shrine in NetworkServer.spawned.Select(o => o.GetComponent<ShrineChanceBehavior>()).Where(s => s != null))
{
    var purchase = shrine.GetComponent<PurchaseInteraction>();
    var outcomes = new List<string>();
    // The cap of 30 ends the loop even if a shrine never closes. In vanilla the shrine closes at
    // its second success.
    for (int i = 0; i < 30 && purchase.available; i++)
    {
        int before = shrine.successfulPurchaseCount;
        shrine.AddShrineStack(interactor);
        // Only a success raises successfulPurchaseCount, so a change in the counter tells a reward
        // from nothing.
        outcomes.Add(shrine.successfulPurchaseCount > before ? "reward" : "nothing");
    }
    Console.WriteLine($"{shrine.name} at {shrine.transform.position}: {string.Join(", ", outcomes)}; {(purchase.available ? "still open" : "closed")}");
}

Console.WriteLine();
Console.WriteLine("== 5. The stage ends and the plug-in is unloaded ==");
UnityEngine.Object.Destroy(directorObject);
// Destroy calls OnDestroy on each component at once, so any OnDestroy on the plug-in has run
// before the cost is printed again.
UnityEngine.Object.Destroy(pluginObject);
Console.WriteLine($"Shrine of Chance credit cost: {shrineCard.directorCreditCost}");
