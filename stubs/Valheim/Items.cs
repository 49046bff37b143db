// Stand-in for the game's items: ItemDrop with its ItemData and SharedData, attacks, damages,
// build piece tables, and the ObjectDB, which holds a dozen of the game's item prefabs. Plain data,
// not the game.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;

public class ItemDrop : MonoBehaviour
{
    public ItemData m_itemData = new ItemData();

    public class ItemData
    {
        public SharedData m_shared = new SharedData();
        public GameObject? m_dropPrefab;
        public int m_quality = 1;
        public float m_durability = 100f;
        public Dictionary<string, string> m_customData = new Dictionary<string, string>();

        // A copy with custom data of its own.
        [MethodImpl(MethodImplOptions.NoInlining)]
        public ItemData Clone()
        {
            var copy = (ItemData)MemberwiseClone();
            copy.m_customData = new Dictionary<string, string>(m_customData);
            return copy;
        }

        public float GetMaxDurability() => m_shared.m_maxDurability + Math.Max(0, m_quality - 1) * m_shared.m_durabilityPerLevel;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetTooltip(ItemData item, int qualityLevel, bool crafting, float worldLevel, int stackOverride, bool showQuality)
        {
            // This stub ignores crafting, worldLevel and stackOverride. It builds only the name,
            // an optional quality line, durability (when the item uses it) and weight, far fewer
            // lines than the game's tooltip. Weight is printed as stored, even when
            // m_scaleWeightByQuality is set.
            string text = Localization.instance.Localize(item.m_shared.m_name);
            if (showQuality) text += "\nQuality: " + qualityLevel;
            if (item.m_shared.m_useDurability) text += $"\nDurability: {item.m_durability:0}/{item.GetMaxDurability():0}";
            return text + $"\nWeight: {item.m_shared.m_weight:0.#}";
        }

        public enum ItemType { None = 0, OneHandedWeapon = 3, Shield = 5, TwoHandedWeapon = 14, Tool = 19, TwoHandedWeaponLeft = 22 }

        public enum AnimationState { OneHanded = 1, TwoHandedAxe = 8, FishingRod = 9, Feaster = 16 }

        public class SharedData
        {
            public string m_name = "";
            public ItemType m_itemType = ItemType.None;
            public Sprite[] m_icons = Array.Empty<Sprite>();
            public int m_variants;
            public int m_maxQuality = 1;
            public float m_weight = 1f;
            public bool m_scaleWeightByQuality;
            public int m_value;
            public bool m_teleportable = true;
            public bool m_useDurability;
            public float m_useDurabilityDrain = 1f;
            public float m_maxDurability = 100f;
            public float m_durabilityPerLevel = 50f;
            public bool m_canBeReparied = true;
            public bool m_destroyBroken = true;
            public int m_toolTier;
            public bool m_tamedOnly;
            public PieceTable? m_buildPieces;
            public Skills.SkillType m_skillType = Skills.SkillType.None;
            public AnimationState m_animationState = AnimationState.OneHanded;
            public HitData.DamageTypes m_damages;
            public Attack? m_attack = new Attack();
            public Attack? m_secondaryAttack;
        }
    }
}


public class Attack
{
    public bool m_harvest;
    public bool m_snowShovel;
    public bool m_snowShovelStrong;
    public float m_snowShovelRadius;
    public float m_snowShovelStrength;
}

public class HitData
{
    public struct DamageTypes
    {
        public float m_damage, m_blunt, m_slash, m_pierce, m_chop, m_pickaxe, m_fire, m_frost, m_lightning, m_poison, m_spirit;

        // What hurts a creature; chop and pickaxe only work on trees and rock.
        public float GetTotalDamage() => m_damage + m_blunt + m_slash + m_pierce + m_fire + m_frost + m_lightning + m_poison + m_spirit;
    }
}

public class Skills
{
    public enum SkillType { None = 0, Swords = 1, Knives = 2, Axes = 7, Pickaxes = 12, Fishing = 104 }
}

public class PieceTable : MonoBehaviour
{
    public List<GameObject> m_pieces = new List<GameObject>();
}

public class CraftingStation : MonoBehaviour { }

public class ObjectDB : MonoBehaviour
{
    public static ObjectDB? instance;

    public List<GameObject> m_items = new List<GameObject>();

    private void Awake()
    {
        instance = this;
        Weapon("Hammer", "$item_hammer", Color(190, 120, 60), ItemDrop.ItemData.ItemType.Tool, s =>
        {
            s.m_buildPieces = Pieces("_HammerPieceTable", "wood_wall", "wood_floor", "piece_workbench");
            s.m_maxQuality = 3; s.m_weight = 2f; s.m_value = 10; s.m_variants = 2;
        });
        Weapon("Hoe", "$item_hoe", Color(150, 150, 150), ItemDrop.ItemData.ItemType.Tool, s =>
        {
            s.m_buildPieces = Pieces("_HoePieceTable", "raise", "path", "paved_road");
            s.m_maxQuality = 4; s.m_weight = 4f; s.m_useDurabilityDrain = 2f;
        });
        Weapon("Cultivator", "$item_cultivator", Color(60, 160, 60), ItemDrop.ItemData.ItemType.Tool, s =>
        {
            s.m_buildPieces = Pieces("_CultivatorPieceTable", "cultivate", "sapling_carrot");
            s.m_maxQuality = 2;
        });
        Weapon("KnifeButcher", "$item_knife_butcher", Color(220, 40, 40), ItemDrop.ItemData.ItemType.OneHandedWeapon, s =>
        {
            s.m_skillType = Skills.SkillType.Knives; s.m_damages.m_slash = 2f;
        });
        Weapon("Scythe", "$item_scythe", Color(240, 220, 60), ItemDrop.ItemData.ItemType.TwoHandedWeapon, s =>
        {
            s.m_attack!.m_harvest = true; s.m_toolTier = 3; s.m_damages.m_slash = 15f; s.m_maxQuality = 4;
        });
        Weapon("FishingRod", "$item_fishingrod", Color(60, 120, 240), ItemDrop.ItemData.ItemType.TwoHandedWeapon, s =>
        {
            s.m_animationState = ItemDrop.ItemData.AnimationState.FishingRod; s.m_skillType = Skills.SkillType.Fishing;
        });
        Weapon("AxeStone", "$item_axe_stone", Color(120, 110, 100), ItemDrop.ItemData.ItemType.OneHandedWeapon, s =>
        {
            s.m_skillType = Skills.SkillType.Axes; s.m_toolTier = 0; s.m_damages.m_slash = 8f; s.m_damages.m_chop = 15f;
        });
        Weapon("AxeBronze", "$item_axe_bronze", Color(200, 140, 40), ItemDrop.ItemData.ItemType.OneHandedWeapon, s =>
        {
            s.m_skillType = Skills.SkillType.Axes; s.m_toolTier = 2; s.m_damages.m_slash = 20f; s.m_damages.m_chop = 35f; s.m_maxQuality = 4;
        });
        Weapon("Battleaxe", "$item_battleaxe", Color(90, 90, 130), ItemDrop.ItemData.ItemType.TwoHandedWeapon, s =>
        {
            s.m_skillType = Skills.SkillType.Axes; s.m_toolTier = 2; s.m_damages.m_slash = 70f; s.m_damages.m_chop = 40f;
            s.m_animationState = ItemDrop.ItemData.AnimationState.TwoHandedAxe;
        });
        Weapon("PickaxeAntler", "$item_pickaxe_antler", Color(230, 220, 200), ItemDrop.ItemData.ItemType.TwoHandedWeapon, s =>
        {
            s.m_skillType = Skills.SkillType.Pickaxes; s.m_toolTier = 1; s.m_damages.m_pierce = 4f; s.m_damages.m_pickaxe = 18f;
        });
        Weapon("PickaxeIron", "$item_pickaxe_iron", Color(80, 80, 90), ItemDrop.ItemData.ItemType.TwoHandedWeapon, s =>
        {
            s.m_skillType = Skills.SkillType.Pickaxes; s.m_toolTier = 3; s.m_damages.m_pierce = 12f; s.m_damages.m_pickaxe = 35f; s.m_maxQuality = 4;
        });
        Weapon("ShovelSnow", "$item_shovel_snow", Color(240, 240, 255), ItemDrop.ItemData.ItemType.Tool, s =>
        {
            s.m_attack = new Attack { m_snowShovel = true, m_snowShovelRadius = 1.5f, m_snowShovelStrength = 2f };
        });
        Weapon("SwordIron", "$item_sword_iron", Color(170, 170, 200), ItemDrop.ItemData.ItemType.OneHandedWeapon, s =>
        {
            s.m_skillType = Skills.SkillType.Swords; s.m_damages.m_slash = 55f;
        });
        // A feast: eaten from, never a tool, though its attack would harvest.
        Weapon("FeastPlatter", "$item_feast_platter", Color(160, 80, 160), ItemDrop.ItemData.ItemType.TwoHandedWeapon, s =>
        {
            s.m_animationState = ItemDrop.ItemData.AnimationState.Feaster; s.m_attack!.m_harvest = true; s.m_useDurability = false;
        });
    }

    public GameObject? GetItemPrefab(string name) => m_items.FirstOrDefault(item => item && item.name == name);

    public GameObject? GetItemPrefab(int hash) => m_items.FirstOrDefault(item => item && item.name.GetStableHashCode() == hash);

    private void Weapon(string prefabName, string token, Color32 colour, ItemDrop.ItemData.ItemType type, Action<ItemDrop.ItemData.SharedData> setup)
    {
        var prefab = new GameObject(prefabName);
        ItemDrop drop = prefab.AddComponent<ItemDrop>();
        ItemDrop.ItemData.SharedData shared = drop.m_itemData.m_shared;
        shared.m_name = token;
        shared.m_itemType = type;
        shared.m_useDurability = true;
        shared.m_icons = new[] { FlatIcon(prefabName + "_icon", colour) };
        setup(shared);
        drop.m_itemData.m_dropPrefab = prefab;
        drop.m_itemData.m_durability = drop.m_itemData.GetMaxDurability();
        m_items.Add(prefab);
    }

    private static PieceTable Pieces(string name, params string[] pieces)
    {
        PieceTable table = new GameObject(name).AddComponent<PieceTable>();
        table.m_pieces = pieces.Select(piece => new GameObject(piece)).ToList();
        return table;
    }

    private static Color32 Color(byte r, byte g, byte b) => new Color32(r, g, b, 255);

    // A 32 by 32 placeholder icon of one colour.
    private static Sprite FlatIcon(string name, Color32 colour)
    {
        var texture = new Texture2D(32, 32, TextureFormat.RGBA32, false) { name = name };
        texture.SetPixels32(Enumerable.Repeat(colour, 32 * 32).ToArray());
        texture.Apply();
        Sprite sprite = Sprite.Create(texture, new Rect(0f, 0f, 32f, 32f), new Vector2(0.5f, 0.5f));
        sprite.name = name;
        return sprite;
    }
}

public static class StringExtensionMethods
{
    // A hash of the text that is the same in every run (FNV-1a over the UTF-16 code units).
    public static int GetStableHashCode(this string text)
    {
        unchecked
        {
            // The game's own GetStableHashCode is a different algorithm, so the same prefab name
            // hashes to a different value here. Hashes made by this stub, such as those
            // VisEquipment keeps or GetItemPrefab(int) looks for, never match ones saved or sent
            // by the game.
            uint hash = 2166136261;
            foreach (char c in text) hash = (hash ^ c) * 16777619;
            return (int)hash;
        }
    }
}
