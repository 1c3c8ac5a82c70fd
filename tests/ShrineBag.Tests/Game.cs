using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using BepInEx;
using BepInEx.Bootstrap;
using RiskOfOptions;
using RoR2;
using ShrineBag.Settings;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Networking;
using Xunit;

// The plug-in's settings and hooks, and the game's content, are static: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ShrineBag.Tests;

/// <summary>
/// Loads the plug-in as the mod loader does, its config in a temporary folder, and plays the game's part around it.
/// </summary>
internal sealed class Game : IDisposable
{
    private readonly string configFolder = Directory.CreateTempSubdirectory().FullName;
    private readonly List<GameObject> objects = [];

    public readonly GameObject PluginObject;
    public readonly InteractableSpawnCard OtherCard = new() { name = "iscChest1", prefab = new GameObject("Chest1"), directorCreditCost = 15 };
    public CharacterBody Player;
    public VehicleSeat Seat;

    public Game(string configText = null, bool riskOfOptions = false)
    {
        Paths.ConfigPath = configFolder;
        if (configText != null) File.WriteAllText(ConfigFile, configText);
        Chainloader.PluginInfos.Clear();
        if (riskOfOptions) Chainloader.PluginInfos["com.rune580.riskofoptions"] = new BepInEx.PluginInfo();
        // The mod loader's plug-in table is read once a process; each test is a new load.
        typeof(ModSettingsManagerCompat).GetField("enabled", BindingFlags.NonPublic | BindingFlags.Static)!.SetValue(null, null);
        ModSettingsManager.Options.Clear();
        NetworkServer.active = true;
        NetworkServer.spawned.Clear();
        GameContent.Register();

        PluginObject = Add("ShrineBag");
        PluginObject.AddComponent<Plugin>();
    }

    public string ConfigFile => Path.Combine(configFolder, "com.solnoto.shrinebag.cfg");

    public static InteractableSpawnCard Card(string variant = "")
        => Addressables.LoadAssetAsync<InteractableSpawnCard>($"RoR2/Base/ShrineChance/iscShrineChance{variant}.asset").WaitForCompletion();

    public GameObject Add(string name)
    {
        var gameObject = new GameObject(name);
        objects.Add(gameObject);
        return gameObject;
    }

    public ShrineChanceBehavior NewShrine()
        => UnityEngine.Object.Instantiate(Card().prefab, new Vector3(), Quaternion.identity).GetComponent<ShrineChanceBehavior>();

    /// <summary>Buys the shrine while it is available, at most 30 times; true for each purchase that rewarded.</summary>
    public static List<bool> BuyUntilClosed(ShrineChanceBehavior shrine)
    {
        var outcomes = new List<bool>();
        for (int i = 0; i < 30 && shrine.GetComponent<PurchaseInteraction>().available; i++)
        {
            int before = shrine.successfulPurchaseCount;
            shrine.AddShrineStack(null);
            outcomes.Add(shrine.successfulPurchaseCount > before);
        }
        return outcomes;
    }

    /// <summary>A director whose card pool holds the Shrine of Chance card (weight 4), unless left out, and another card (weight 6).</summary>
    public SceneDirector NewDirector(bool withShrine = true)
    {
        var director = Add("SceneDirector").AddComponent<SceneDirector>();
        director.interactableCredit = 100;
        if (withShrine) director.interactableCards.Add(new DirectorCard { spawnCard = Card(), selectionWeight = 4 });
        director.interactableCards.Add(new DirectorCard { spawnCard = OtherCard, selectionWeight = 6 });
        return director;
    }

    /// <summary>A shrine buys without a bag, and a populated scene leaves the card's weight and cost as vanilla.</summary>
    public void AssertShrinesWeightsAndCostsAreVanilla()
    {
        var shrine = NewShrine();
        BuyUntilClosed(shrine);
        Assert.Null(shrine.GetComponent<ShrineChanceBagMarket>());
        var director = NewDirector();
        director.interactableCredit = 0;
        director.PopulateScene();
        Assert.Equal(20, Card().directorCreditCost);
        Assert.Equal(4f, director.GenerateInteractableCardSelection().GetChoice(0).weight);
    }

    /// <summary>A run on the given stage, with one player seated in the drop pod at (10, 0, 5).</summary>
    public void StartStage(int stageClearCount)
    {
        Add("Run").AddComponent<Run>().stageClearCount = stageClearCount;
        var playerObject = Add("Player");
        playerObject.transform.position = new Vector3(10, 0, 5);
        Player = playerObject.AddComponent<CharacterBody>();
        Player.isPlayerControlled = true;
        Add("PlayerMaster").AddComponent<PlayerCharacterMasterController>().body = Player;
        Seat = Add("SurvivorPod").AddComponent<VehicleSeat>();
        Seat.currentPassengerBody = Player;
    }

    public void Dispose()
    {
        foreach (var gameObject in objects) UnityEngine.Object.Destroy(gameObject);
        Directory.Delete(configFolder, true);
    }
}
