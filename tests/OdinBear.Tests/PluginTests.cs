using System;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx.Bootstrap;
using ServerSync;
using UnityEngine;
using Xunit;
using Plugin = OdinBear.OdinBear;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace OdinBear.Tests
{
    // The plug-in and the game hold static state: the loader starts the plug-in once, after a user
    // has edited its settings file, then the game wakes with a few of its own items.
    public class GameFixture
    {
        public readonly string ConfigPath;

        public GameFixture()
        {
            Directory.CreateDirectory(Path.Combine("BepInEx", "config"));
            // The file is written before Chainloader.Start so that Bind reads these two values
            // instead of their defaults. Bind then rewrites the whole file with every bound entry,
            // so the sections and entry count checked later come from the plug-in, not from this
            // text.
            File.WriteAllText(Path.Combine("BepInEx", "config", "Galtedex.OdinBear.cfg"),
                "[Polar Bear]\nHealth = 900\n\n[Black Bear Cub]\nGrow-up time = 600\n");
            ConfigPath = Chainloader.Start(typeof(Plugin).Assembly)[0].Config.ConfigFilePath;
            new GameObject("_ZNetScene").AddComponent<ZNetScene>();
            var objectDBObject = new GameObject("_ObjectDB");
            // The object stays inactive so that the item library's postfix on Awake finds
            // WolfPelt, Silver and Vineberry by name. Other game items named in costs are left out
            // with a warning.
            objectDBObject.SetActive(false);
            var objectDB = objectDBObject.AddComponent<ObjectDB>();
            foreach (string name in new[] { "WolfPelt", "Silver", "Vineberry" })
                objectDB.m_items.Add(new GameObject(name).AddComponent<ItemDrop>().gameObject);
            objectDBObject.SetActive(true);
        }
    }

    [CollectionDefinition("Game")]
    public class GameCollection : ICollectionFixture<GameFixture> { }

    [Collection("Game")]
    public class PluginTests(GameFixture fixture)
    {
        private static GameObject Prefab(string name) => ZNetScene.instance.GetPrefab(name);

        /// <summary>
        /// Each requirement is shown as "name amount perLevel". Single throws unless the item has
        /// exactly one recipe.
        /// </summary>
        private static string[] Costs(string item) => ObjectDB.instance.m_recipes.Single(recipe => recipe.m_item.name == item)
            .m_resources.Select(cost => $"{cost.m_resItem.name} {cost.m_amount} {cost.m_amountPerLevel}").ToArray();

        /// <summary>
        /// The stub Debug writes to Console, so swapping Console.Out captures its lines. The
        /// finally block restores the writer even if the action throws.
        /// </summary>
        private static string Logged(Action action)
        {
            TextWriter console = Console.Out;
            var output = new StringWriter();
            Console.SetOut(output);
            try { action(); }
            finally { Console.SetOut(console); }
            return output.ToString();
        }

        /// <summary>
        /// The object is inactive while prepare runs, so the test can set up the m_conversion list
        /// before SetActive(true) runs the station's Awake.
        /// </summary>
        private static CookingStation WakeStation(Action<CookingStation> prepare)
        {
            var stationObject = new GameObject("piece_cookingstation");
            stationObject.SetActive(false);
            var station = stationObject.AddComponent<CookingStation>();
            prepare(station);
            stationObject.SetActive(true);
            return station;
        }

        [Fact]
        public void SettingsAreWrittenSyncedAndAnEditedValueReachesItsCreature()
        {
            string[] lines = File.ReadAllLines(fixture.ConfigPath);
            // The headers come out sorted because Save groups entries by section and orders the
            // groups by name.
            Assert.Equal(["[Bear]", "[Bear Cub]", "[Black Bear]", "[Black Bear Cub]", "[General]", "[Polar Bear]", "[Polar Bear Cub]"],
                lines.Where(line => line.StartsWith('[')));
            // Save writes "key = value" once per bound entry, so this counts 22 entries.
            Assert.Equal(22, lines.Count(line => line.Contains(" = ")));
            // The value 900 comes from the edited file, not from the default.
            Assert.Equal(900, Prefab("MidgardBear_Polar").GetComponent<Humanoid>().m_health);
            Assert.Equal(600, Prefab("MidgardBear_black_cub").GetComponent<Growup>().m_growTime);

            // A value that changes while the game runs, as a locked server's does on joining, reaches the prefab too.
            Plugin.PolarBearHealth.Value = 1000;
            Plugin.BlackBearCubGrowupTime.Value = 300;
            Assert.Equal(1000, Prefab("MidgardBear_Polar").GetComponent<Humanoid>().m_health);
            Assert.Equal(300, Prefab("MidgardBear_black_cub").GetComponent<Growup>().m_growTime);
            // The fixture's values are restored, since the bear test expects 900 and 600 whatever
            // order the tests run in.
            Plugin.PolarBearHealth.Value = 900;
            Plugin.BlackBearCubGrowupTime.Value = 600;

            // The field is private and static, so it is read by reflection.
            var configSync = (ConfigSync)typeof(Plugin).GetField("configSync", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            // This is the same count as the file's entry lines.
            Assert.Equal(22, configSync.Entries.Count(entry => entry.SynchronizedConfig));
            Assert.Equal("Lock Configuration", configSync.LockingConfig.Key);
        }

        [Fact]
        public void PrefabsItemsAndRecipesReachTheGameLeavingOutACostTheGameLacks()
        {
            // In the stub, GetComponent<Component>() is null only on a prefab with no components,
            // so this counts the 19 registered prefabs whose bundle line lists none.
            Assert.Equal(19, ZNetScene.instance.m_prefabs.Count(prefab => prefab.GetComponent<Component>() == null));
            // The three game items were never added to ZNetScene, so this counts only the 30 item
            // prefabs that the plug-in registered there.
            Assert.Equal(30, ObjectDB.instance.m_items.Count(ZNetScene.instance.m_prefabs.Contains));
            // AddItems adds one recipe per crafting station entry of each item, giving 17 in all.
            Assert.Equal(17, ObjectDB.instance.m_recipes.Count);

            var helmet = ObjectDB.instance.m_recipes.Single(recipe => recipe.m_item.name == "MidgardBear_Helmet_T3");
            Assert.Equal(("Forge", 3), (helmet.m_craftingStation, helmet.m_minStationLevel));
            // The order is the cost names first, then upgrade-only names, because Union keeps
            // first-seen order. OdinBearFur appears in both lists (12, plus 5 per level).
            // TrophyMidgardBear appears only among the upgrade costs, so its amount is 0 and its
            // per-level amount is 1.
            Assert.Equal(["MidgardBear_Helmet_T2 1 0", "OdinBearFur 12 5", "WolfPelt 5 0", "Silver 8 0", "TrophyMidgardBear 0 1"],
                Costs("MidgardBear_Helmet_T3"));
            // Vineberry is present because the fixture put it in ObjectDB.
            Assert.Equal(["OdinBearMeat_Raw 1 0", "Vineberry 2 0"], Costs("Midgard_BearStew"));
        }

        [Fact]
        public void BearsAndCubsReachTheGameWithTheirSettings()
        {
            // The polar bear shows the file's 900, while the other bears keep their own health. In
            // the stub, GetComponentInChildren looks only at the prefab itself.
            Assert.Equal(["MidgardBear 250 10 300 3", "MidgardBear_Polar 900 10 300 4", "MidgardBear_Black 50 10 300 2"],
                new[] { "MidgardBear", "MidgardBear_Polar", "MidgardBear_Black" }.Select(Prefab).Select(bear =>
                    $"{bear.name} {bear.GetComponent<Humanoid>().m_health} {bear.GetComponent<Humanoid>().m_runSpeed} " +
                    $"{bear.GetComponentInChildren<Sadle>(true).m_maxStamina} {bear.GetComponentInChildren<Sadle>(true).m_staminaRegen}"));
            // Only the black cub's grow-up time comes from the edited file (600); the other cubs
            // show 1200.
            Assert.Equal(["MidgardBear_cub 60 1200", "MidgardBear_black_cub 60 600", "MidgardBear_polar_cub 60 1200"],
                new[] { "MidgardBear_cub", "MidgardBear_black_cub", "MidgardBear_polar_cub" }.Select(Prefab).Select(cub =>
                    $"{cub.name} {cub.GetComponent<Humanoid>().m_health} {cub.GetComponent<Growup>().m_growTime}"));

            Assert.Equal(Character.Faction.Boss, Plugin.raeBearPolar.CreatureFaction);
            Assert.Equal(Heightmap.Biome.Mountain | Heightmap.Biome.BlackForest, Plugin.raeBear.Biome);
            // The Drops indexer creates a default Drop on first access and returns the same one
            // afterwards, so both reads see the plug-in's 2 and 66.
            Assert.Equal((2f, 66f), (Plugin.raeBearBlack.Drops["OdinBearFur"].Amount.max, Plugin.raeBearBlack.Drops["OdinBearFur"].DropChance));
        }

        [Fact]
        public void EachStationGetsTheBearMeatConversionOnceAndTheFirstIsLogged()
        {
            CookingStation[] stations = [];
            // All three wakes run inside Logged, so every line written while the stations wake is
            // captured.
            string log = Logged(() => stations =
            [
                WakeStation(_ => { }),
                WakeStation(station => station.m_conversion = null),
                WakeStation(station => station.m_conversion.Add(new CookingStation.ItemConversion
                {
                    m_from = ObjectDB.instance.GetItemPrefab("OdinBearMeat_Raw").GetComponent<ItemDrop>(),
                    m_to = ObjectDB.instance.GetItemPrefab("OdinBearMeat_Cooked").GetComponent<ItemDrop>(),
                    m_cookTime = 25f
                }))
            ]);
            foreach (var station in stations)
            {
                var conversion = Assert.Single(station.m_conversion);
                Assert.Equal(("OdinBearMeat_Raw", "OdinBearMeat_Cooked", 25f), (conversion.m_from.name, conversion.m_to.name, conversion.m_cookTime));
            }
            // Three stations wake, yet only one "Added custom conversion" line is expected.
            Assert.Single(log.Split('\n'), line => line.StartsWith("Added custom conversion"));
        }

        [Fact]
        public void AStationGetsNothingWhenTheGameLacksTheMeat()
        {
            // The game's ObjectDB is kept here and restored in finally, because the other tests
            // read ObjectDB.instance.
            ObjectDB game = ObjectDB.instance;
            var emptyObject = new GameObject("_EmptyObjectDB");
            // The object stays inactive, so its Awake and the item library's postfix never run and
            // the database stays without items.
            emptyObject.SetActive(false);
            ObjectDB.instance = emptyObject.AddComponent<ObjectDB>();
            try
            {
                CookingStation station = null;
                string log = Logged(() => station = WakeStation(_ => { }));
                Assert.Empty(station.m_conversion);
                // The stub's Debug.LogError prefixes "Error:", so this detects that an error was
                // logged.
                Assert.Contains("Error:", log);
            }
            finally { ObjectDB.instance = game; }
        }
    }
}
