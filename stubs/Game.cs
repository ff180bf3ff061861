// Stand-in for the game's own classes, written for this project and no copy of the game: only the
// members that the plug-in and the other stand-ins use. The game itself is not rebuilt.
using System;
using System.Collections.Generic;
using UnityEngine;

public class Character : MonoBehaviour
{
    public enum Faction { ForestMonsters, Boss }

    public float m_runSpeed;
    public float m_health;
}

public class Humanoid : Character { }

public class Heightmap
{
    [Flags]
    public enum Biome { None = 0, Meadows = 1, BlackForest = 2, Mountain = 4 }
}

public class Sadle : MonoBehaviour
{
    public float m_maxStamina;
    public float m_staminaRegen;
    public float m_staminaRegenHungry;
}

public class Growup : MonoBehaviour
{
    public float m_growTime;
}

public class ItemDrop : MonoBehaviour { }

public class CookingStation : MonoBehaviour
{
    public class ItemConversion
    {
        public ItemDrop m_from;
        public ItemDrop m_to;
        public float m_cookTime;
    }

    public List<ItemConversion> m_conversion = new();

    private void Awake() { }
}

public class Recipe
{
    public class Requirement
    {
        public ItemDrop m_resItem;
        public int m_amount;
        public int m_amountPerLevel;
    }

    public ItemDrop m_item;
    /// <summary>
    /// This is a plain name here; the game's Recipe holds a CraftingStation component in this
    /// field.
    /// </summary>
    public string m_craftingStation;
    public int m_minStationLevel;
    public Requirement[] m_resources;
}

public class ObjectDB : MonoBehaviour
{
    public static ObjectDB instance;
    public List<GameObject> m_items = new();
    public List<Recipe> m_recipes = new();

    public GameObject GetItemPrefab(string name) => m_items.Find(item => item.name == name);

    private void Awake() { instance = this; }
}

public class ZNetScene : MonoBehaviour
{
    public static ZNetScene instance;
    public List<GameObject> m_prefabs = new();

    /// <summary>
    /// This searches the list on each call; the game's ZNetScene looks names up in a table filled
    /// during Awake.
    /// </summary>
    public GameObject GetPrefab(string name) => m_prefabs.Find(prefab => prefab.name == name);

    private void Awake() { instance = this; }
}
