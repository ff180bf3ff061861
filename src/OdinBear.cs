/*
 * Registers a set of tameable bear creatures and their cubs. It also registers attack items,
 * armour, food, and sound and effect prefabs from the odinbear asset bundle, and binds per-variant
 * stat settings that ServerSync shares from server to clients. Awake binds every setting first,
 * because the creature setup that follows reads those values straight onto each prefab's Humanoid,
 * Sadle and Growup components. Start writes the current values onto the same prefabs again and
 * hooks the config change event, so later edits or synced values are copied over too. A Harmony
 * postfix on CookingStation.Awake adds a raw-to-cooked bear meat conversion to each cooking
 * station as it wakes.
 */
using BepInEx;
using HarmonyLib;
using System.Collections.Generic;
using System.Reflection;
using CreatureManager;
using ItemManager;
using static ItemManager.PrefabManager;
using UnityEngine;
using BepInEx.Configuration;
using BepInEx.Bootstrap;
using ServerSync;

namespace OdinBear
{
    /// <summary>
    /// BepInEx takes the plugin identity from the constants below. The incompatibility attribute
    /// makes BepInEx refuse to load this plugin when a plugin with the named GUID is present.
    /// </summary>
    [BepInPlugin(ModGUID, ModName, ModVersion)]
    [BepInIncompatibility("org.bepinex.plugins.valheim_plus")]
    public class OdinBear : BaseUnityPlugin
    {
        const string ModName = "OdinBear";
        const string ModVersion = "1.4.5";
        /// <summary>
        /// ModGUID also names the Harmony instance that applies the patches at the end of Awake.
        /// </summary>
        const string ModGUID = "Galtedex.OdinBear";

        /// <summary>
        /// There is one handle per creature variant, each assigned in Awake. They stay null until
        /// Awake reaches each assignment, which is why ApplyBearStats checks them before touching
        /// their prefabs.
        /// </summary>
        internal static Creature raeBear;
        internal static Creature raeBearPolar;
        internal static Creature raeBearBlack;
        /// <summary>
        /// The three cub handles get only health and grow time from config; their other stats are
        /// left as the prefab holds them.
        /// </summary>
        internal static Creature raeBearCub;
        internal static Creature raeBearBlackCub;
        internal static Creature raeBearPolarCub;

        #region ConfigSetup

        /// <summary>
        /// Binds one entry in the plugin's config file and registers it with ServerSync, which
        /// shares its value from the server when SynchronizedConfig is true. Every call in this
        /// file leaves synchronizedSetting at its default of true, so every setting here, the lock
        /// included, is a synchronized one.
        /// </summary>
        private ConfigEntry<T> config<T>(string group, string name, T value, ConfigDescription description, bool synchronizedSetting = true)
        {
            ConfigEntry<T> configEntry = Config.Bind(group, name, value, description);
            configSync.AddConfigEntry(configEntry).SynchronizedConfig = synchronizedSetting;
            return configEntry;
        }

        /// <summary>
        /// This overload wraps a plain description string in a ConfigDescription. Only the lock
        /// setting uses it; the stat settings pass a ConfigDescription directly.
        /// </summary>
        private ConfigEntry<T> config<T>(string group, string name, T value, string description, bool synchronizedSetting = true) => config(group, name, value, new ConfigDescription(description), synchronizedSetting);

        /// <summary>
        /// Lets the lock setting appear as On and Off in the config file. Its members carry
        /// explicit numbers, with On as 1, because the entry is handed to AddLockingConfigEntry.
        /// </summary>
        private enum Toggle
        {
            On = 1,
            Off = 0
        }

        internal static ConfigEntry<bool> ServerConfigLocked = null!;
        /// <summary>
        /// The lock entry that Awake binds and passes to ServerSync as its locking switch. It must
        /// be bound before that call.
        /// </summary>
        static ConfigEntry<Toggle> serverConfigLocked;

        /// <summary>
        /// Stat settings for the three adult variants. Awake binds them under the sections Bear,
        /// Black Bear and Polar Bear with the same five keys, so the file holds a Running Speed key
        /// in each of three sections. Integer values widen to the float fields of Humanoid they are
        /// written to; float values go to the saddle's stamina fields.
        /// </summary>
        internal static ConfigEntry<int> BearRunningSpeed = null!;
        internal static ConfigEntry<int> BearHealth = null!;
        internal static ConfigEntry<float> BearStamina = null!;
        internal static ConfigEntry<float> BearStaminaRegen = null!;
        internal static ConfigEntry<float> BearStaminaRegenHungry = null!;

        internal static ConfigEntry<int> BlackBearRunningSpeed = null!;
        internal static ConfigEntry<int> BlackBearHealth = null!;
        internal static ConfigEntry<float> BlackBearStamina = null!;
        internal static ConfigEntry<float> BlackBearStaminaRegen = null!;
        internal static ConfigEntry<float> BlackBearStaminaRegenHungry = null!;

        internal static ConfigEntry<int> PolarBearRunningSpeed = null!;
        internal static ConfigEntry<int> PolarBearHealth = null!;
        internal static ConfigEntry<float> PolarBearStamina = null!;
        internal static ConfigEntry<float> PolarBearStaminaRegen = null!;
        internal static ConfigEntry<float> PolarBearStaminaRegenHungry = null!;

        /// <summary>
        /// Each cub has two settings: health, and the grow-up time in seconds that is written to
        /// Growup.m_growTime. The default of 1200 seconds is 20 minutes.
        /// </summary>
        internal static ConfigEntry<int> BearCubHealth = null!;
        internal static ConfigEntry<int> BearCubGrowupTime = null!;

        internal static ConfigEntry<int> BlackBearCubHealth = null!;
        internal static ConfigEntry<int> BlackBearCubGrowupTime = null!;

        internal static ConfigEntry<int> PolarBearCubHealth = null!;
        internal static ConfigEntry<int> PolarBearCubGrowupTime = null!;

        #endregion

        /// <summary>
        /// Created in a static initializer, so it exists before Awake calls the config helper.
        /// ModName serves as both the ServerSync identifier and the display name. The version
        /// reported and the minimum accepted are both ModVersion, so ServerSync's version check
        /// does not accept a peer running an older plugin version.
        /// </summary>
        private static readonly ConfigSync configSync = new(ModName)
                                                        { DisplayName = ModName, CurrentVersion = ModVersion, MinimumRequiredVersion = ModVersion };
        /// <summary>
        /// Order matters here. Settings are bound before the creature blocks read their Value, and
        /// PatchAll is the last step, so no cooking station is patched before the meat items it
        /// looks up by name have been registered with ItemManager.
        /// </summary>
        public void Awake()
        {
            // Localization Manager Initialization
            LocalizationManager.Localizer.Load();

            // Define Server-Side Config
            serverConfigLocked = config("General", "Lock Configuration", Toggle.On, "If on, the configuration is locked and can be changed by server admins only.");
            // Makes the entry bound on the line above the switch that ServerSync consults for
            // locking; the call needs an already bound entry.
            configSync.AddLockingConfigEntry(serverConfigLocked);

            // Define Config for Bear Stats
            BearRunningSpeed = config("Bear",
                "Running Speed",
                10,
                new ConfigDescription("Declare running speed for Bear"));

            // Health defaults differ by variant: 250 for the base bear, 50 for the black bear and
            // 700 for the polar bear. All three share a running speed of 10 and stamina of 300.
            BearHealth = config("Bear",
                "Health",
                250,
                new ConfigDescription("Declare health points for Bear"));

            BearStamina = config("Bear",
                "Stamina",
                300f,
                new ConfigDescription("Declare stamina for Bear"));
                
            // Stamina regen defaults rise from 2 for the black bear to 3 for the base bear and 4
            // for the polar bear. Each variant's hungry regen defaults to 1.
            BearStaminaRegen = config("Bear",
                "Stamina Regen",
                3f,
                new ConfigDescription("Declare stamina regen for Bear"));

            BearStaminaRegenHungry = config("Bear",
                "Stamina Regen Hungry",
                1f,
                new ConfigDescription("Declare stamina regen when hungry for Bear"));

            BlackBearRunningSpeed = config("Black Bear",
                "Running Speed",
                10,
                new ConfigDescription("Declare running speed for Black Bear"));

            BlackBearHealth = config("Black Bear",
                "Health",
                50,
                new ConfigDescription("Declare health points for Black Bear"));

            BlackBearStamina = config("Black Bear",
                "Stamina",
                300f,
                new ConfigDescription("Declare stamina for Black Bear"));

            BlackBearStaminaRegen = config("Black Bear",
                "Stamina Regen",
                2f,
                new ConfigDescription("Declare stamina regen for Black Bear"));

            BlackBearStaminaRegenHungry = config("Black Bear",
                "Stamina Regen Hungry",
                1f,
                new ConfigDescription("Declare stamina regen when hungry for Black Bear"));

            PolarBearRunningSpeed = config("Polar Bear",
                "Running Speed",
                10,
                new ConfigDescription("Declare running speed for Polar Bear"));

            PolarBearHealth = config("Polar Bear",
                "Health",
                700,
                new ConfigDescription("Declare health points for Polar Bear"));

            PolarBearStamina = config("Polar Bear",
                "Stamina",
                300f,
                new ConfigDescription("Declare stamina for Polar Bear"));
            
            PolarBearStaminaRegen = config("Polar Bear",
                "Stamina Regen",
                4f,
                new ConfigDescription("Declare stamina regen for Polar Bear"));

            PolarBearStaminaRegenHungry = config("Polar Bear",
                "Stamina Regen Hungry",
                1f,
                new ConfigDescription("Declare stamina regen when hungry for Polar Bear"));

            // The cub sections bind Health here and Grow-up time further down. Both keys of one
            // cub land in the same section because they use the same section name string.
            BearCubHealth = config("Bear Cub",
                "Health",
                60,
                new ConfigDescription("Declare health points for Bear Cub"));

            BlackBearCubHealth = config("Black Bear Cub",
                "Health",
                60,
                new ConfigDescription("Declare health points for Black Bear Cub"));

            PolarBearCubHealth = config("Polar Bear Cub",
                "Health",
                60,
                new ConfigDescription("Declare health points for Polar Bear Cub"));

            BearCubGrowupTime = config("Bear Cub",
                "Grow-up time",
                1200,
                new ConfigDescription("Declare growup time needed to convert cub into a Bear. Time in seconds."));

            BlackBearCubGrowupTime = config("Black Bear Cub",
                "Grow-up time",
                1200,
                new ConfigDescription("Declare growup time needed to convert cub into a Black Bear. Time in seconds."));

            PolarBearCubGrowupTime = config("Polar Bear Cub",
                "Grow-up time",
                1200,
                new ConfigDescription("Declare growup time needed to convert cub into a Polar Bear. Time in seconds."));

            // Register Sounds and Visual Effects
            RegisterPrefab("odinbear", "sfx_odinbear_footstep", "assets");
            // Each sound and effect prefab is loaded from the odinbear bundle, inside its assets
            // folder, and registered by name through ItemManager's PrefabManager.
            RegisterPrefab("odinbear", "sfx_odinbear_alerted", "assets");
            RegisterPrefab("odinbear", "sfx_odinbear_death", "assets");
            RegisterPrefab("odinbear", "vfx_odinbear_death", "assets");
            RegisterPrefab("odinbear", "sfx_odinbear_idle", "assets");
            RegisterPrefab("odinbear", "sfx_odinbear_hit", "assets");
            RegisterPrefab("odinbear", "fx_odinbear_crit", "assets");
            RegisterPrefab("odinbear", "fx_odinbear_backstab", "assets");
            RegisterPrefab("odinbear", "vfx_odinbear_hit", "assets");
            RegisterPrefab("odinbear", "vfx_odinbear_soothed", "assets");
            RegisterPrefab("odinbear", "vfx_odinbear_love", "assets");
            RegisterPrefab("odinbear", "sfx_odinbear_consume", "assets");
            RegisterPrefab("odinbear", "sfx_odinbear_attack_hit", "assets");

            // Setup Ragdolls
            RegisterPrefab("odinbear", "MidgardBear_cub_Rag", "assets");
            // Ragdoll prefabs are registered the same way. There is a plain, a White and a Black
            // version for both adult and cub.
            RegisterPrefab("odinbear", "MidgardBear_cub_Rag_White", "assets");
            RegisterPrefab("odinbear", "MidgardBear_cub_Rag_Black", "assets");
            RegisterPrefab("odinbear", "MidgardBear_Rag", "assets");
            RegisterPrefab("odinbear", "MidgardBear_Rag_White", "assets");
            RegisterPrefab("odinbear", "MidgardBear_Rag_Black", "assets");

            // Register Attacks for config
            Item MidgardBearAttackBite = new("odinbear", "OdinBear_Attack_Bite", "assets")
            {
                Configurable = Configurability.Stats
            };

            // Each adult variant has a bite item plus left and right claw items, nine in all; the
            // polar bear's claws use the White names. Configurability.Stats exposes only their
            // stats in the config, and none of them is given crafting requirements.
            Item MidgardBearAttackClawL = new("odinbear", "OdinBear_Attack_ClawL", "assets")
            {
                Configurable = Configurability.Stats
            };

            Item MidgardBearAttackClawR = new("odinbear", "OdinBear_Attack_ClawR", "assets")
            {
                Configurable = Configurability.Stats
            };

            Item MidgardBearAttackBitePolar = new("odinbear", "OdinBear_Attack_Bite_Polar", "assets")
            {
                Configurable = Configurability.Stats
            };

            Item MidgardBearAttackClawLWhite = new("odinbear", "OdinBear_Attack_ClawL_White", "assets")
            {
                Configurable = Configurability.Stats
            };

            Item MidgardBearAttackClawRWhite = new("odinbear", "OdinBear_Attack_ClawR_White", "assets")
            {
                Configurable = Configurability.Stats
            };
            
            Item MidgardBearAttackBiteBlack = new("odinbear", "OdinBear_Attack_Bite_Black", "assets")
            {
                Configurable = Configurability.Stats
            };

            Item MidgardBearAttackClawLBlack = new("odinbear", "OdinBear_Attack_ClawL_Black", "assets")
            {
                Configurable = Configurability.Stats
            };

            Item MidgardBearAttackClawRBlack = new("odinbear", "OdinBear_Attack_ClawR_Black", "assets")
            {
                Configurable = Configurability.Stats
            };

            // Register Items
            Item MidgardBearSaddle = new("odinbear", "SaddleMidgardBear", "assets");
            // Crafting.Add takes the station and its minimum level, so the saddle needs a level 1
            // workbench plus 10 leather scraps and 8 bronze. No Configurable value is set for it,
            // so it keeps ItemManager's default.
            MidgardBearSaddle.Crafting.Add(CraftingTable.Workbench, 1);
            MidgardBearSaddle.RequiredItems.Add("LeatherScraps", 10);
            MidgardBearSaddle.RequiredItems.Add("Bronze", 8);

            // Fur, trophy and both meats have no recipe here. They come from the creature drops
            // below, and cooked meat also comes from the cooking station conversion added by the
            // patch.
            Item OdinBearFur = new("odinbear", "OdinBearFur", "assets");

            Item OdinBearTrophy = new("odinbear", "TrophyMidgardBear", "assets");

            Item OdinBearMeatRaw = new("odinbear", "OdinBearMeat_Raw", "assets");
            Item OdinBearMeatCooked = new("odinbear", "OdinBearMeat_Cooked", "assets");

            Item OdinBearJerky = new("odinbear", "Midgard_BearJerky", "assets");
            // Jerky and stew use Configurability.Recipe, so only their recipes appear in the
            // config. The jerky needs a level 3 cauldron and the stew a level 5 one.
            OdinBearJerky.Crafting.Add(CraftingTable.Cauldron, 3);
            OdinBearJerky.RequiredItems.Add("OdinBearMeat_Raw", 1);
            OdinBearJerky.RequiredItems.Add("Honey", 1);
            OdinBearJerky.Configurable = Configurability.Recipe;

            Item OdinBearStew = new("odinbear", "Midgard_BearStew", "assets");
            OdinBearStew.Crafting.Add(CraftingTable.Cauldron, 5);
            OdinBearStew.RequiredItems.Add("OdinBearMeat_Raw", 1);
            OdinBearStew.RequiredItems.Add("Vineberry", 2);
            OdinBearStew.RequiredItems.Add("AsksvinMeat", 1);
            OdinBearStew.Configurable = Configurability.Recipe;

            // Gear items use Configurability.Full. RequiredItems is the crafting cost and
            // RequiredUpgradeItems the cost of each upgrade; every piece of gear here upgrades
            // with one trophy and five furs.
            Item OdinBearShield = new("odinbear", "MidgardBear_Shield", "assets");
            OdinBearShield.Crafting.Add(CraftingTable.Forge, 1);
            OdinBearShield.RequiredItems.Add("TrophyMidgardBear", 1);
            OdinBearShield.RequiredItems.Add("OdinBearFur", 4);
            OdinBearShield.RequiredItems.Add("Iron", 8);
            OdinBearShield.RequiredUpgradeItems.Add("TrophyMidgardBear", 1);
            OdinBearShield.RequiredUpgradeItems.Add("OdinBearFur", 5);
            OdinBearShield.Configurable = Configurability.Full;

            Item OdinBearCape = new("odinbear", "CapeMidgardBear", "assets");
            OdinBearCape.Crafting.Add(CraftingTable.Workbench, 1);
            OdinBearCape.RequiredItems.Add("OdinBearFur", 5);
            OdinBearCape.RequiredItems.Add("Bronze", 3);
            OdinBearCape.RequiredItems.Add("Dandelion", 3);
            OdinBearCape.RequiredUpgradeItems.Add("TrophyMidgardBear", 1);
            OdinBearCape.RequiredUpgradeItems.Add("OdinBearFur", 5);
            OdinBearCape.Configurable = Configurability.Full;

            Item OdinBearCapePuff = new("odinbear", "CapeMidgardBear_Puff", "assets");
            OdinBearCapePuff.Crafting.Add(CraftingTable.Workbench, 1);
            OdinBearCapePuff.RequiredItems.Add("OdinBearFur", 10);
            OdinBearCapePuff.RequiredItems.Add("JuteRed", 5);
            OdinBearCapePuff.RequiredItems.Add("Chain", 4);
            OdinBearCapePuff.RequiredUpgradeItems.Add("TrophyMidgardBear", 1);
            OdinBearCapePuff.RequiredUpgradeItems.Add("OdinBearFur", 5);
            OdinBearCapePuff.Configurable = Configurability.Full;

            Item OdinBearHelmet = new("odinbear", "MidgardBear_Helmet_T2", "assets");
            OdinBearHelmet.Crafting.Add(CraftingTable.Forge, 1);
            OdinBearHelmet.RequiredItems.Add("TrophyMidgardBear", 1);
            OdinBearHelmet.RequiredItems.Add("OdinBearFur", 10);
            OdinBearHelmet.RequiredItems.Add("Iron", 5);
            OdinBearHelmet.RequiredUpgradeItems.Add("TrophyMidgardBear", 1);
            OdinBearHelmet.RequiredUpgradeItems.Add("OdinBearFur", 5);
            OdinBearHelmet.Configurable = Configurability.Full;
            
            // Higher tiers consume the previous tier as an ingredient, so the helmets form a
            // chain. A T4 helmet built from scratch takes three crafts and costs 22 fur, one
            // trophy, 5 iron, 5 wolf pelts, 8 silver, 10 lox pelts, 8 black metal and 4 flametal.
            Item OdinBearHelmetIron = new("odinbear", "MidgardBear_Helmet_T3", "assets");
            OdinBearHelmetIron.Crafting.Add(CraftingTable.Forge, 3);
            OdinBearHelmetIron.RequiredItems.Add("MidgardBear_Helmet_T2", 1);
            OdinBearHelmetIron.RequiredItems.Add("OdinBearFur", 12);
            OdinBearHelmetIron.RequiredItems.Add("WolfPelt", 5);
            OdinBearHelmetIron.RequiredItems.Add("Silver", 8);
            OdinBearHelmetIron.RequiredUpgradeItems.Add("TrophyMidgardBear", 1);
            OdinBearHelmetIron.RequiredUpgradeItems.Add("OdinBearFur", 5);
            OdinBearHelmetIron.Configurable = Configurability.Full;


            Item OdinBearHelmetFlametal = new("odinbear", "MidgardBear_Helmet_T4", "assets");
            OdinBearHelmetFlametal.Crafting.Add(CraftingTable.ArtisanTable, 1);
            OdinBearHelmetFlametal.RequiredItems.Add("MidgardBear_Helmet_T3", 1);
            OdinBearHelmetFlametal.RequiredItems.Add("LoxPelt", 10);
            OdinBearHelmetFlametal.RequiredItems.Add("BlackMetal", 8);
            OdinBearHelmetFlametal.RequiredItems.Add("Flametal", 4);
            OdinBearHelmetFlametal.RequiredUpgradeItems.Add("TrophyMidgardBear", 1);
            OdinBearHelmetFlametal.RequiredUpgradeItems.Add("OdinBearFur", 5);
            OdinBearHelmetFlametal.Configurable = Configurability.Full;

            Item OdinBearLegsBronze = new("odinbear", "ArmorMidgardBearLegs_T1", "assets");
            OdinBearLegsBronze.Crafting.Add(CraftingTable.Workbench, 1);
            OdinBearLegsBronze.RequiredItems.Add("OdinBearFur", 6);
            OdinBearLegsBronze.RequiredItems.Add("LeatherScraps", 10);
            OdinBearLegsBronze.RequiredItems.Add("Bronze", 3);
            OdinBearLegsBronze.RequiredUpgradeItems.Add("TrophyMidgardBear", 1);
            OdinBearLegsBronze.RequiredUpgradeItems.Add("OdinBearFur", 5);
            OdinBearLegsBronze.Configurable = Configurability.Full;

            // Leg armour chains the same way from T1 to T4. T2 takes bronze at a level 1 forge,
            // while T3 needs a level 3 forge and T4 the artisan table.
            Item OdinBearLegsIron = new("odinbear", "ArmorMidgardBearLegs_T2", "assets");
            OdinBearLegsIron.Crafting.Add(CraftingTable.Forge, 1);
            OdinBearLegsIron.RequiredItems.Add("ArmorMidgardBearLegs_T1", 1);
            OdinBearLegsIron.RequiredItems.Add("OdinBearFur", 4);
            OdinBearLegsIron.RequiredItems.Add("Bronze", 8);
            OdinBearLegsIron.RequiredUpgradeItems.Add("TrophyMidgardBear", 1);
            OdinBearLegsIron.RequiredUpgradeItems.Add("OdinBearFur", 5);
            OdinBearLegsIron.Configurable = Configurability.Full;

            Item OdinBearLegsSilver = new("odinbear", "ArmorMidgardBearLegs_T3", "assets");
            OdinBearLegsSilver.Crafting.Add(CraftingTable.Forge, 3);
            OdinBearLegsSilver.RequiredItems.Add("ArmorMidgardBearLegs_T2", 1);
            OdinBearLegsSilver.RequiredItems.Add("OdinBearFur", 8);
            OdinBearLegsSilver.RequiredItems.Add("Iron", 10);
            OdinBearLegsSilver.RequiredItems.Add("BoneFragments", 10);
            OdinBearLegsSilver.RequiredUpgradeItems.Add("TrophyMidgardBear", 1);
            OdinBearLegsSilver.RequiredUpgradeItems.Add("OdinBearFur", 5);
            OdinBearLegsSilver.Configurable = Configurability.Full;

            Item OdinBearLegsFlametal = new("odinbear", "ArmorMidgardBearLegs_T4", "assets");
            OdinBearLegsFlametal.Crafting.Add(CraftingTable.ArtisanTable, 1);
            OdinBearLegsFlametal.RequiredItems.Add("ArmorMidgardBearLegs_T3", 1);
            OdinBearLegsFlametal.RequiredItems.Add("OdinBearFur", 15);
            OdinBearLegsFlametal.RequiredItems.Add("BlackMetal", 10);
            OdinBearLegsFlametal.RequiredItems.Add("Flametal", 5);
            OdinBearLegsFlametal.RequiredUpgradeItems.Add("TrophyMidgardBear", 1);
            OdinBearLegsFlametal.RequiredUpgradeItems.Add("OdinBearFur", 5);
            OdinBearLegsFlametal.Configurable = Configurability.Full;

            Item OdinBearChestBronze = new("odinbear", "ArmorMidgardBearChest_T1", "assets");
            OdinBearChestBronze.Crafting.Add(CraftingTable.Workbench, 1);
            OdinBearChestBronze.RequiredItems.Add("TrophyMidgardBear", 1);
            OdinBearChestBronze.RequiredItems.Add("OdinBearFur", 6);
            OdinBearChestBronze.RequiredItems.Add("LeatherScraps", 10);
            OdinBearChestBronze.RequiredItems.Add("Bronze", 6);
            OdinBearChestBronze.RequiredUpgradeItems.Add("TrophyMidgardBear", 1);
            OdinBearChestBronze.RequiredUpgradeItems.Add("OdinBearFur", 5);
            OdinBearChestBronze.Configurable = Configurability.Full;

            // Chest pieces also chain from T1 to T4, and every tier takes trophies: 1 each for T1
            // and T2, and 2 each for T3 and T4. Building T4 from scratch therefore needs 6
            // trophies and 46 fur.
            Item OdinBearChestIron = new("odinbear", "ArmorMidgardBearChest_T2", "assets");
            OdinBearChestIron.Crafting.Add(CraftingTable.Forge, 1);
            OdinBearChestIron.RequiredItems.Add("ArmorMidgardBearChest_T1", 1);
            OdinBearChestIron.RequiredItems.Add("TrophyMidgardBear", 1);
            OdinBearChestIron.RequiredItems.Add("OdinBearFur", 10);
            OdinBearChestIron.RequiredItems.Add("Iron", 8);
            OdinBearChestIron.RequiredUpgradeItems.Add("TrophyMidgardBear", 1);
            OdinBearChestIron.RequiredUpgradeItems.Add("OdinBearFur", 5);
            OdinBearChestIron.Configurable = Configurability.Full;

            Item OdinBearChestSilver = new("odinbear", "ArmorMidgardBearChest_T3", "assets");
            OdinBearChestSilver.Crafting.Add(CraftingTable.Forge, 3);
            OdinBearChestSilver.RequiredItems.Add("ArmorMidgardBearChest_T2", 1);
            OdinBearChestSilver.RequiredItems.Add("TrophyMidgardBear", 2);
            OdinBearChestSilver.RequiredItems.Add("OdinBearFur", 15);
            OdinBearChestSilver.RequiredItems.Add("Silver", 12);
            OdinBearChestSilver.RequiredUpgradeItems.Add("TrophyMidgardBear", 1);
            OdinBearChestSilver.RequiredUpgradeItems.Add("OdinBearFur", 5);
            OdinBearChestSilver.Configurable = Configurability.Full;

            Item OdinBearChestFlametal = new("odinbear", "ArmorMidgardBearChest_T4", "assets");
            OdinBearChestFlametal.Crafting.Add(CraftingTable.ArtisanTable, 1);
            OdinBearChestFlametal.RequiredItems.Add("ArmorMidgardBearChest_T3", 1);
            OdinBearChestFlametal.RequiredItems.Add("TrophyMidgardBear", 2);
            OdinBearChestFlametal.RequiredItems.Add("OdinBearFur", 15);
            OdinBearChestFlametal.RequiredItems.Add("Flametal", 8);
            OdinBearChestFlametal.RequiredUpgradeItems.Add("TrophyMidgardBear", 1);
            OdinBearChestFlametal.RequiredUpgradeItems.Add("OdinBearFur", 5);
            OdinBearChestFlametal.Configurable = Configurability.Full;


            #region Spawn Settings
            // Creature registers the prefab with CreatureManager, and the initializer sets its
            // faction, spawning and taming rules. Biome flags combine with bitwise or, so this
            // variant may spawn in both Mountain and Black Forest. It is tamed with Honey.
            raeBear = new("odinbear", "MidgardBear", "assets")
            {
                //Loot Stuff
                ConfigurationEnabled = true,
                CreatureFaction = Character.Faction.ForestMonsters,
                Biome = Heightmap.Biome.Mountain | Heightmap.Biome.BlackForest,
                CanSpawn = true,

                //Interaction Stuff
                CanBeTamed = true,
                CanHaveStars = true,
                TamingTime = 1000f,
                FedDuration = 600f,
                FoodItems = "Honey",

                //Spawn Stuff
                SpawnChance = 3f,
                GroupSize = new Range(1, 1),
                CheckSpawnInterval = 2000,
                SpecificSpawnTime = SpawnTime.Always,
                SpecificSpawnArea = SpawnArea.Everywhere,
                RequiredWeather = Weather.None,
                RequiredAltitude = new Range(10, 1000),
                AttackImmediately = false,
                ForestSpawn = Forest.Both,
                SpawnAltitude = 0.1f,

                Maximum = 1
            };
            // Drops is indexed by item name. Amount is the count range and DropChance the
            // percentage chance for that item, so the base bear yields 1 to 5 furs and 3 to 6 raw
            // meat at 66 each, and a single trophy at 20.
            raeBear.Drops["OdinBearFur"].Amount = new Range(1, 5);
            raeBear.Drops["OdinBearFur"].DropChance = 66;
            raeBear.Drops["OdinBearMeat_Raw"].Amount = new Range(3, 6);
            raeBear.Drops["OdinBearMeat_Raw"].DropChance = 66;
            raeBear.Drops["TrophyMidgardBear"].Amount = new Range(1, 1);
            raeBear.Drops["TrophyMidgardBear"].DropChance = 20;
            // These values are read once, when the prefab is set up. Later changes to the config,
            // including values synced from the server after joining, do not reach the prefab
            // through these lines; ApplyBearStats sets them again in Start and on each change.
            raeBear.Prefab.GetComponent<Humanoid>().m_runSpeed = BearRunningSpeed.Value;
            raeBear.Prefab.GetComponent<Humanoid>().m_health = BearHealth.Value;
            // GetComponentInChildren with includeInactive set to true also finds a Sadle on a
            // child object that is inactive in the prefab, which the plain overload would skip.
            raeBear.Prefab.GetComponentInChildren<Sadle>(true).m_maxStamina = BearStamina.Value;
            raeBear.Prefab.GetComponentInChildren<Sadle>(true).m_staminaRegen = BearStaminaRegen.Value;
            raeBear.Prefab.GetComponentInChildren<Sadle>(true).m_staminaRegenHungry = BearStaminaRegenHungry.Value;

            // The polar bear reuses the base bear's spawn, taming and drop settings, but it is
            // placed in the Boss faction and limited to the Mountain biome.
            raeBearPolar = new("odinbear", "MidgardBear_Polar", "assets")
            {
                //Loot Stuff
                ConfigurationEnabled = true,
                CreatureFaction = Character.Faction.Boss,
                Biome = Heightmap.Biome.Mountain,
                CanSpawn = true,

                //Interaction Stuff
                CanBeTamed = true,
                CanHaveStars = true,
                TamingTime = 1000f,
                FedDuration = 600f,
                FoodItems = "Honey",

                //Spawn Stuff
                SpawnChance = 3f,
                GroupSize = new Range(1, 1),
                CheckSpawnInterval = 2000,
                SpecificSpawnTime = SpawnTime.Always,
                SpecificSpawnArea = SpawnArea.Everywhere,
                RequiredWeather = Weather.None,
                RequiredAltitude = new Range(10, 1000),
                AttackImmediately = false,
                ForestSpawn = Forest.Both,
                SpawnAltitude = 0.1f,

                Maximum = 1
            };
            raeBearPolar.Drops["OdinBearFur"].Amount = new Range(1, 5);
            raeBearPolar.Drops["OdinBearFur"].DropChance = 66;
            raeBearPolar.Drops["OdinBearMeat_Raw"].Amount = new Range(3, 6);
            raeBearPolar.Drops["OdinBearMeat_Raw"].DropChance = 66;
            raeBearPolar.Drops["TrophyMidgardBear"].Amount = new Range(1, 1);
            raeBearPolar.Drops["TrophyMidgardBear"].DropChance = 20;
            raeBearPolar.Prefab.GetComponent<Humanoid>().m_runSpeed = PolarBearRunningSpeed.Value;
            raeBearPolar.Prefab.GetComponent<Humanoid>().m_health = PolarBearHealth.Value;
            raeBearPolar.Prefab.GetComponentInChildren<Sadle>(true).m_maxStamina = PolarBearStamina.Value;
            raeBearPolar.Prefab.GetComponentInChildren<Sadle>(true).m_staminaRegen = PolarBearStaminaRegen.Value;
            raeBearPolar.Prefab.GetComponentInChildren<Sadle>(true).m_staminaRegenHungry = PolarBearStaminaRegenHungry.Value;

            // The black bear spawns in Meadows only and drops smaller amounts: 1 to 2 fur and 1 to
            // 2 raw meat, with the same 66 and 20 chances.
            raeBearBlack = new("odinbear", "MidgardBear_Black", "assets")
            {
                //Loot Stuff
                ConfigurationEnabled = true,
                CreatureFaction = Character.Faction.ForestMonsters,
                Biome = Heightmap.Biome.Meadows,
                CanSpawn = true,

                //Interaction Stuff
                CanBeTamed = true,
                CanHaveStars = true,
                TamingTime = 1000f,
                FedDuration = 600f,
                FoodItems = "Honey",

                //Spawn Stuff
                SpawnChance = 3f,
                GroupSize = new Range(1, 1),
                CheckSpawnInterval = 2000,
                SpecificSpawnTime = SpawnTime.Always,
                SpecificSpawnArea = SpawnArea.Everywhere,
                RequiredWeather = Weather.None,
                RequiredAltitude = new Range(10, 1000),
                AttackImmediately = false,
                ForestSpawn = Forest.Both,
                SpawnAltitude = 0.1f,

                Maximum = 1
            };
            raeBearBlack.Drops["OdinBearFur"].Amount = new Range(1, 2);
            raeBearBlack.Drops["OdinBearFur"].DropChance = 66;
            raeBearBlack.Drops["OdinBearMeat_Raw"].Amount = new Range(1, 2);
            raeBearBlack.Drops["OdinBearMeat_Raw"].DropChance = 66;
            raeBearBlack.Drops["TrophyMidgardBear"].Amount = new Range(1, 1);
            raeBearBlack.Drops["TrophyMidgardBear"].DropChance = 20;
            raeBearBlack.Prefab.GetComponent<Humanoid>().m_runSpeed = BlackBearRunningSpeed.Value;
            raeBearBlack.Prefab.GetComponent<Humanoid>().m_health = BlackBearHealth.Value;
            raeBearBlack.Prefab.GetComponentInChildren<Sadle>(true).m_maxStamina = BlackBearStamina.Value;
            raeBearBlack.Prefab.GetComponentInChildren<Sadle>(true).m_staminaRegen = BlackBearStaminaRegen.Value;
            raeBearBlack.Prefab.GetComponentInChildren<Sadle>(true).m_staminaRegenHungry = BlackBearStaminaRegenHungry.Value;

            // Cubs set Biome to None, so no biome flag is set for them. Their initializer sets no
            // taming, faction or spawn-timing values, unlike the adults.
            raeBearCub = new("odinbear", "MidgardBear_cub", "assets")
            {
                //Loot Stuff
                Biome = Heightmap.Biome.None,
                CanSpawn = true,

                //Spawn Stuff
                SpawnChance = 100f,
                GroupSize = new Range(1, 1),
                Maximum = 1
            };
            // Cub drops are fixed at one raw meat and one fur, each with a 50 percent chance.
            raeBearCub.Drops["OdinBearMeat_Raw"].Amount = new Range(1, 1);
            raeBearCub.Drops["OdinBearMeat_Raw"].DropChance = 50;
            raeBearCub.Drops["OdinBearFur"].Amount = new Range(1, 1);
            raeBearCub.Drops["OdinBearFur"].DropChance = 50;
            raeBearCub.Prefab.GetComponent<Humanoid>().m_health = BearCubHealth.Value;
            raeBearCub.Prefab.GetComponent<Growup>().m_growTime = BearCubGrowupTime.Value;

            raeBearBlackCub = new("odinbear", "MidgardBear_black_cub", "assets")
            {
                //Loot Stuff
                Biome = Heightmap.Biome.None,
                CanSpawn = true,

                //Spawn Stuff
                SpawnChance = 100f,
                GroupSize = new Range(1, 1),
                Maximum = 1
            };
            raeBearBlackCub.Drops["OdinBearMeat_Raw"].Amount = new Range(1, 1);
            raeBearBlackCub.Drops["OdinBearMeat_Raw"].DropChance = 50;
            raeBearBlackCub.Drops["OdinBearFur"].Amount = new Range(1, 1);
            raeBearBlackCub.Drops["OdinBearFur"].DropChance = 50;
            raeBearBlackCub.Prefab.GetComponent<Humanoid>().m_health = BlackBearCubHealth.Value;
            raeBearBlackCub.Prefab.GetComponent<Growup>().m_growTime = BlackBearCubGrowupTime.Value;

            raeBearPolarCub = new("odinbear", "MidgardBear_polar_cub", "assets")
            {
                //Loot Stuff
                Biome = Heightmap.Biome.None,
                CanSpawn = true,

                //Spawn Stuff
                SpawnChance = 100f,
                GroupSize = new Range(1, 1),
                Maximum = 1
            };
            raeBearPolarCub.Drops["OdinBearMeat_Raw"].Amount = new Range(1, 1);
            raeBearPolarCub.Drops["OdinBearMeat_Raw"].DropChance = 50;
            raeBearPolarCub.Drops["OdinBearFur"].Amount = new Range(1, 1);
            raeBearPolarCub.Drops["OdinBearFur"].DropChance = 50;
            raeBearPolarCub.Prefab.GetComponent<Humanoid>().m_health = PolarBearCubHealth.Value;
            raeBearPolarCub.Prefab.GetComponent<Growup>().m_growTime = PolarBearCubGrowupTime.Value;
            #endregion

            // PatchAll scans this assembly for HarmonyPatch classes, which here means the nested
            // CookingStationPatch. Using ModGUID as the Harmony id keeps these patches apart from
            // other plugins' patches.
            new Harmony(ModGUID).PatchAll(Assembly.GetExecutingAssembly());
        }

        /// <summary>
        /// Start runs after every plugin's Awake, by which time the config has finished binding. It
        /// writes the current config values onto the prefabs a second time, and again whenever a
        /// setting changes, as when a server's synced values arrive.
        /// </summary>
        private void Start()
        {
            // Runs once before the handler is attached, so the values present at Start reach the
            // prefabs even if no setting changes later.
            ApplyBearStats();
            // SettingChanged fires for any entry in this plugin's config file, so a change to one
            // bear's value reapplies all six prefabs. The lambda ignores both event arguments.
            Config.SettingChanged += (_, _) => ApplyBearStats();
        }

        /// <summary>
        /// Repeats the stat assignment from Awake so the prefabs carry the current values. It
        /// changes only the prefabs; creatures already spawned keep their old stats.
        /// </summary>
        private void ApplyBearStats()
        {
            // Apply Base Bear Stats
            if (raeBear?.Prefab != null)
            {
                // The null-conditional yields null for an unassigned handle, and the Prefab
                // comparison covers a missing prefab, so a variant whose setup did not finish is
                // skipped rather than throwing.
                var baseBearHumanoid = raeBear.Prefab.GetComponent<Humanoid>();
                baseBearHumanoid.m_runSpeed = BearRunningSpeed.Value;
                baseBearHumanoid.m_health = BearHealth.Value;

                // The Sadle lookup includes inactive children, matching the lookup in Awake, so
                // the same component receives the latest stamina values.
                var baseBearSadle = raeBear.Prefab.GetComponentInChildren<Sadle>(true);
                baseBearSadle.m_maxStamina = BearStamina.Value;
                baseBearSadle.m_staminaRegen = BearStaminaRegen.Value;
                baseBearSadle.m_staminaRegenHungry = BearStaminaRegenHungry.Value;
            }

            // Apply Polar Bear Stats
            if (raeBearPolar?.Prefab != null)
            {
                var polarBearHumanoid = raeBearPolar.Prefab.GetComponent<Humanoid>();
                polarBearHumanoid.m_runSpeed = PolarBearRunningSpeed.Value;
                polarBearHumanoid.m_health = PolarBearHealth.Value;

                var polarBearSadle = raeBearPolar.Prefab.GetComponentInChildren<Sadle>(true);
                polarBearSadle.m_maxStamina = PolarBearStamina.Value;
                polarBearSadle.m_staminaRegen = PolarBearStaminaRegen.Value;
                polarBearSadle.m_staminaRegenHungry = PolarBearStaminaRegenHungry.Value;
            }

            // Apply Black Bear Stats
            if (raeBearBlack?.Prefab != null)
            {
                var blackBearHumanoid = raeBearBlack.Prefab.GetComponent<Humanoid>();
                blackBearHumanoid.m_runSpeed = BlackBearRunningSpeed.Value;
                blackBearHumanoid.m_health = BlackBearHealth.Value;

                var blackBearSadle = raeBearBlack.Prefab.GetComponentInChildren<Sadle>(true);
                blackBearSadle.m_maxStamina = BlackBearStamina.Value;
                blackBearSadle.m_staminaRegen = BlackBearStaminaRegen.Value;
                blackBearSadle.m_staminaRegenHungry = BlackBearStaminaRegenHungry.Value;
            }

            // Apply Cub Stats
            if (raeBearCub?.Prefab != null)
            {
                // Cubs receive only health and grow time, as in Awake; they have no run speed or
                // saddle stamina settings.
                raeBearCub.Prefab.GetComponent<Humanoid>().m_health = BearCubHealth.Value;
                raeBearCub.Prefab.GetComponent<Growup>().m_growTime = BearCubGrowupTime.Value;
            }

            if (raeBearBlackCub?.Prefab != null)
            {
                raeBearBlackCub.Prefab.GetComponent<Humanoid>().m_health = BlackBearCubHealth.Value;
                raeBearBlackCub.Prefab.GetComponent<Growup>().m_growTime = BlackBearCubGrowupTime.Value;
            }

            if (raeBearPolarCub?.Prefab != null)
            {
                raeBearPolarCub.Prefab.GetComponent<Humanoid>().m_health = PolarBearCubHealth.Value;
                raeBearPolarCub.Prefab.GetComponent<Growup>().m_growTime = PolarBearCubGrowupTime.Value;
            }
        }

        /// <summary>
        /// Targets CookingStation; the method attribute below selects Awake. The postfix runs after
        /// the game's own Awake on each station instance.
        /// </summary>
        [HarmonyPatch(typeof(CookingStation))]
        public static class CookingStationPatch
        {
            /// <summary>
            /// Static, so it is shared by all stations for the session. It only limits the success
            /// log to the first station; every station still gets its own conversion.
            /// </summary>
            private static bool ConversionAdded = false;

            [HarmonyPostfix]
            [HarmonyPatch("Awake")]
            public static void Awake_Postfix(CookingStation __instance)
            {
                if (__instance == null)
                {
                    Debug.LogError("CookingStation instance is null in Awake_Postfix.");
                    return;
                }

                // A station without a conversion list gets an empty one, so the Exists and Add
                // calls in AddCustomConversion have a list to work on.
                if (__instance.m_conversion == null)
                {
                    // Initialize m_conversion as an empty list if it is null
                    __instance.m_conversion = new List<CookingStation.ItemConversion>();
                }

                // Add the custom conversion
                AddCustomConversion(__instance);
            }

            /// <summary>
            /// Adds the meat conversion to one station's list unless it is already there. Any
            /// exception is caught and logged, so a failure here does not escape into the station's
            /// Awake.
            /// </summary>
            private static void AddCustomConversion(CookingStation station)
            {
                try
                {
                    if (station == null || station.m_conversion == null)
                    {
                        Debug.LogError("CookingStation or m_conversion is null during AddCustomConversion.");
                        return;
                    }

                    // Ensure the conversion doesn't already exist
                    bool conversionExists = station.m_conversion.Exists(c =>
                        c.m_from.name == "OdinBearMeat_Raw" &&
                        c.m_to.name == "OdinBearMeat_Cooked");

                    // The match is by prefab name on both ends, so running this twice on the same
                    // station leaves a single raw-to-cooked entry. The cook time set below is 25
                    // seconds.
                    if (conversionExists)
                    {
                        return; // Conversion already exists; no need to add it again
                    }

                    // Manually create the conversion
                    var newConversion = new CookingStation.ItemConversion
                    {
                        m_from = ObjectDB.instance.GetItemPrefab("OdinBearMeat_Raw").GetComponent<ItemDrop>(),
                        m_to = ObjectDB.instance.GetItemPrefab("OdinBearMeat_Cooked").GetComponent<ItemDrop>(),
                        m_cookTime = 25f
                    };

                    // If GetItemPrefab finds no prefab, the GetComponent call above throws and the
                    // catch below logs it. This check handles a prefab that is found but has no
                    // ItemDrop.
                    if (newConversion.m_from == null || newConversion.m_to == null)
                    {
                        Debug.LogError("Could not find prefabs for 'OdinBearMeat_Raw' or 'OdinBearMeat_Cooked'.");
                        return;
                    }

                    // The conversion goes into this station's own list; the static flag below only
                    // decides whether to log.
                    station.m_conversion.Add(newConversion);
                    if (ConversionAdded == false)
                    {
                        Debug.Log($"Added custom conversion: {newConversion.m_from.name} -> {newConversion.m_to.name} with cook time {newConversion.m_cookTime}s.");
                        ConversionAdded = true;
                    }
                    
                }
                catch (System.Exception ex)
                {
                    // Logs the full exception text, stack trace included, and returns normally so
                    // the station's Awake completes.
                    Debug.LogError($"Exception in AddCustomConversion: {ex}");
                }
            }
        }
    }
}
