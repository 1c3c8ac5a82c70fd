/*
 * These methods spawn networked Shrine of Chance copies evenly around the first player's body,
 * facing inward. The plugin calls Prepare on every scene population and BeEvil after a first-stage
 * vehicle exit, and AlreadySpawned keeps it to one ring per scene. The shrine prefab is loaded
 * lazily on the first spawn and reused afterwards.
 */
using System.Linq;
using RoR2;
using ShrineBag.Settings;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Networking;

namespace ShrineBag.Testing;

internal static class TheEvilCouncil
{
    private const float COUNCIL_MIN_DISTANCE = 5f;
    private const float COUNCIL_MAX_DISTANCE = 15f;

    private static bool initialized;
    
    private static GameObject shrinePrefab;

    public static bool AlreadySpawned { get; private set; }
    
    public static void Prepare() => AlreadySpawned = false;

    public static void BeEvil(int configuredCouncilSize)
    {
        var shrineCount = ModSettings.CouncilSize.Constraint.Clamp(configuredCouncilSize);
        // The radius grows linearly from 5 to 15 with the council size. Half the constraint's
        // maximum gives 5 + 0.5 * 10 = 10.
        var councilRadius = COUNCIL_MIN_DISTANCE + (shrineCount * (COUNCIL_MAX_DISTANCE - COUNCIL_MIN_DISTANCE) / ModSettings.CouncilSize.Constraint.Max);
        
        if (!initialized)
            Initialize();
        
        // Use the first player's body as the council's center.
        var player = PlayerCharacterMasterController.instances.FirstOrDefault()?.body
                     ?? throw new System.NullReferenceException("Failed to find a PlayerBody during 'The Council' spawn procedure.");
        // Members are spaced 360/total degrees apart, so 4 shrines sit at 0, 90, 180 and 270
        // degrees.
        for (var i = 0; i < shrineCount; i++)
        {
            var position = GetCouncilMemberPosition(player.corePosition, i, shrineCount, councilRadius);
            // NetworkServer.Spawn replicates each shrine to clients; the caller only reaches this
            // on an active server.
            NetworkServer.Spawn(Object.Instantiate(shrinePrefab, position, GetCouncilMemberRotation(player.corePosition, position)));
        }
        
        AlreadySpawned = true;
    }
    
    private static Vector3 GetCouncilMemberPosition(Vector3 center, int index, int total, float radius)
    {
        var angle = index * (360f / total) * Mathf.Deg2Rad;
        var x = Mathf.Cos(angle) * radius;
        var z = Mathf.Sin(angle) * radius;
        return center + new Vector3(x, 0, z);
    }

    private static Quaternion GetCouncilMemberRotation(Vector3 center, Vector3 memberPos)
    {
        var lookDirection = center - memberPos;
        return Quaternion.LookRotation(lookDirection);
    }

    private static void Initialize()
    {
        shrinePrefab = Addressables.LoadAssetAsync<GameObject>("RoR2/Base/ShrineChance/ShrineChance.prefab").WaitForCompletion()
                       ?? throw new System.InvalidOperationException("Failed to load Shrine of Chance prefab.");

        initialized = true;
    }
}
