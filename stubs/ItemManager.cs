// Stand-in for the item library, written for this project and no copy of it: it loads prefabs from
// the plug-in's embedded asset bundle and, through Harmony postfixes on the game's Awakes, adds them
// to ZNetScene and the items with their recipes to ObjectDB. Configurable is kept, not acted on:
// no per-item config entries are made.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using HarmonyLib;
using UnityEngine;

namespace ItemManager
{
    /// <summary>
    /// The library's CraftingTable has more values, such as Disabled, Inventory and Custom; only
    /// four are kept here.
    /// </summary>
    public enum CraftingTable { Workbench, Cauldron, Forge, ArtisanTable }

    [System.Flags]
    public enum Configurability { Recipe = 1, Stats = 2, Full = Recipe | Stats }

    public static class PrefabManager
    {
        private static readonly Dictionary<string, AssetBundle> bundles = new();
        private static readonly List<GameObject> prefabs = new();

        static PrefabManager()
        {
            Harmony harmony = new("ItemManager");
            harmony.Patch(AccessTools.Method(typeof(ZNetScene), "Awake"), postfix: new HarmonyMethod(typeof(PrefabManager), nameof(AddPrefabs)));
            harmony.Patch(AccessTools.Method(typeof(ObjectDB), "Awake"), postfix: new HarmonyMethod(typeof(Item), nameof(Item.AddItems)));
        }

        // Loads the bundle once, from the embedded resource "<folder>.<bundle>" of whichever loaded
        // assembly holds it.
        public static AssetBundle RegisterAssetBundle(string assetBundleFileName, string folderName = "assets")
        {
            string resource = $"{folderName}.{assetBundleFileName}";
            if (!bundles.TryGetValue(resource, out var bundle))
            {
                Stream stream = System.AppDomain.CurrentDomain.GetAssemblies().Where(assembly => !assembly.IsDynamic)
                    .Select(assembly => assembly.GetManifestResourceStream(resource)).FirstOrDefault(found => found != null)
                    ?? throw new FileNotFoundException($"No embedded asset bundle {resource}");
                bundles[resource] = bundle = AssetBundle.LoadFromStream(stream);
            }
            return bundle;
        }

        internal static GameObject LoadPrefab(string assetBundleFileName, string prefabName, string folderName) =>
            RegisterAssetBundle(assetBundleFileName, folderName).LoadAsset<GameObject>(prefabName)
            ?? throw new KeyNotFoundException($"No prefab {prefabName} in asset bundle {assetBundleFileName}");

        public static GameObject RegisterPrefab(string assetBundleFileName, string prefabName, string folderName = "assets")
        {
            GameObject prefab = LoadPrefab(assetBundleFileName, prefabName, folderName);
            prefabs.Add(prefab);
            return prefab;
        }

        private static void AddPrefabs(ZNetScene __instance) => __instance.m_prefabs.AddRange(prefabs);
    }

    public class Item
    {
        private static readonly List<Item> registeredItems = new();

        public readonly GameObject Prefab;
        public readonly CraftingStationList Crafting = new();
        public readonly RequiredResourceList RequiredItems = new();
        public readonly RequiredResourceList RequiredUpgradeItems = new();
        public Configurability Configurable;

        public Item(string assetBundleFileName, string prefabName, string folderName = "assets")
        {
            Prefab = PrefabManager.RegisterPrefab(assetBundleFileName, prefabName, folderName);
            registeredItems.Add(this);
        }

        internal static void AddItems(ObjectDB __instance)
        {
            __instance.m_items.AddRange(registeredItems.Select(item => item.Prefab));
            foreach (Item item in registeredItems)
                foreach ((CraftingTable table, int level) in item.Crafting.Stations)
                    __instance.m_recipes.Add(new Recipe
                    {
                        m_item = item.Prefab.GetComponent<ItemDrop>(),
                        m_craftingStation = table.ToString(),
                        m_minStationLevel = level,
                        m_resources = item.Requirements(__instance)
                    });
        }

        // One requirement per item named in the costs or the upgrade costs; a name that the game
        // lacks is left out.
        private Recipe.Requirement[] Requirements(ObjectDB objectDB)
        {
            var requirements = new List<Recipe.Requirement>();
            foreach (string name in RequiredItems.Amounts.Keys.Union(RequiredUpgradeItems.Amounts.Keys))
            {
                GameObject resource = objectDB.GetItemPrefab(name);
                if (resource == null)
                {
                    Debug.LogWarning($"The recipe for {Prefab.name} needs {name}, which the game lacks: left out.");
                    continue;
                }
                requirements.Add(new Recipe.Requirement
                {
                    m_resItem = resource.GetComponent<ItemDrop>(),
                    m_amount = RequiredItems.Amounts.GetValueOrDefault(name),
                    m_amountPerLevel = RequiredUpgradeItems.Amounts.GetValueOrDefault(name)
                });
            }
            return requirements.ToArray();
        }
    }

    public class CraftingStationList
    {
        internal readonly List<(CraftingTable Table, int Level)> Stations = new();
        public void Add(CraftingTable table, int level) => Stations.Add((table, level));
    }

    public class RequiredResourceList
    {
        internal readonly Dictionary<string, int> Amounts = new();
        public void Add(string itemName, int amount) => Amounts[itemName] = amount;
    }
}
