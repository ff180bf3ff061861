// Stand-in for the creature library, written for this project and no copy of it: a Creature loads
// its prefab from the plug-in's asset bundle and keeps the spawn, taming and drop settings it is
// given (no spawner is built from them); its prefab joins ZNetScene through a Harmony postfix on the
// game's Awake.
using System.Collections.Generic;
using HarmonyLib;
using ItemManager;
using UnityEngine;

namespace CreatureManager
{
    public enum SpawnTime { Always }
    public enum SpawnArea { Everywhere }
    public enum Weather { None }
    public enum Forest { Both }

    public class Range(float min, float max)
    {
        public float min = min;
        public float max = max;
    }

    public class Drop
    {
        public Range Amount = new(1, 1);
        public float DropChance = 100;
    }

    public class DropList
    {
        private readonly Dictionary<string, Drop> drops = new();
        public Drop this[string prefabName] => drops.TryGetValue(prefabName, out Drop drop) ? drop : drops[prefabName] = new Drop();
    }

    public class Creature
    {
        private static readonly List<GameObject> creaturePrefabs = new();

        static Creature()
        {
            new Harmony("CreatureManager").Patch(AccessTools.Method(typeof(ZNetScene), "Awake"),
                postfix: new HarmonyMethod(typeof(Creature), nameof(AddCreatures)));
        }

        public readonly GameObject Prefab;
        public readonly DropList Drops = new();
        public bool ConfigurationEnabled;
        public Character.Faction CreatureFaction;
        public Heightmap.Biome Biome;
        public bool CanSpawn;
        public bool CanBeTamed;
        public bool CanHaveStars;
        public float TamingTime;
        public float FedDuration;
        public string FoodItems;
        public float SpawnChance;
        public Range GroupSize;
        public int CheckSpawnInterval;
        public SpawnTime SpecificSpawnTime;
        public SpawnArea SpecificSpawnArea;
        public Weather RequiredWeather;
        public Range RequiredAltitude;
        public bool AttackImmediately;
        public Forest ForestSpawn;
        public float SpawnAltitude;
        public int Maximum;

        public Creature(string assetBundleFileName, string prefabName, string folderName = "assets")
        {
            Prefab = PrefabManager.LoadPrefab(assetBundleFileName, prefabName, folderName);
            creaturePrefabs.Add(Prefab);
        }

        private static void AddCreatures(ZNetScene __instance) => __instance.m_prefabs.AddRange(creaturePrefabs);
    }
}
