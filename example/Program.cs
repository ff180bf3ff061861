// The host's part: the loader starts the plug-in, then the game wakes its prefab list and its item
// database (holding the game's own items that the recipes name) and places a cooking station.
using System;
using System.Linq;
using BepInEx.Bootstrap;
using UnityEngine;

// Chainloader.Start wakes the plug-in and then calls its Start before ZNetScene and ObjectDB
// exist, so the settings file has already been written when its path is printed.
var plugins = Chainloader.Start(typeof(OdinBear.OdinBear).Assembly);
Console.WriteLine($"Settings file: {plugins[0].Config.ConfigFilePath}");

new GameObject("_ZNetScene").AddComponent<ZNetScene>();
var objectDBObject = new GameObject("_ObjectDB");
// The object stays inactive so that ObjectDB's Awake, and the item library's postfix that looks
// recipe costs up by name, run only after the game's own items below are in m_items. A cost naming
// an item not yet there would be left out.
objectDBObject.SetActive(false);
var objectDB = objectDBObject.AddComponent<ObjectDB>();
foreach (string name in "LeatherScraps Bronze Honey Vineberry Iron Dandelion JuteRed Chain WolfPelt Silver LoxPelt BlackMetal Flametal BoneFragments".Split(' '))
    objectDB.m_items.Add(new GameObject(name).AddComponent<ItemDrop>().gameObject);
objectDBObject.SetActive(true);
// The station is woken at once, after ObjectDB, so the conversions it receives can name items
// found there.
var station = new GameObject("piece_cookingstation").AddComponent<CookingStation>();

// Sadle and Growup are optional, so their values are printed only where they are found.
foreach (var creature in ZNetScene.instance.m_prefabs.Where(prefab => prefab.GetComponent<Humanoid>() != null))
{
    var humanoid = creature.GetComponent<Humanoid>();
    var sadle = creature.GetComponentInChildren<Sadle>(true);
    var growup = creature.GetComponent<Growup>();
    Console.WriteLine($"{creature.name}: health {humanoid.m_health}, running speed {humanoid.m_runSpeed}"
        + (sadle != null ? $", stamina {sadle.m_maxStamina}, regen {sadle.m_staminaRegen}, hungry regen {sadle.m_staminaRegenHungry}" : "")
        + (growup != null ? $", grow-up time {growup.m_growTime}s" : ""));
}
Console.WriteLine($"Prefabs in the game: {ZNetScene.instance.m_prefabs.Count}; items: {ObjectDB.instance.m_items.Count}; recipes: {ObjectDB.instance.m_recipes.Count}");
foreach (var recipe in ObjectDB.instance.m_recipes)
    Console.WriteLine($"Recipe {recipe.m_item.name} at {recipe.m_craftingStation} level {recipe.m_minStationLevel}: "
        + string.Join(", ", recipe.m_resources.Select(r => $"{r.m_amount} {r.m_resItem.name} (+{r.m_amountPerLevel} per level)")));
foreach (var conversion in station.m_conversion)
    Console.WriteLine($"Cooking station: {conversion.m_from.name} -> {conversion.m_to.name}, {conversion.m_cookTime}s");
