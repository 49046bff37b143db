// Stand-in for the game's characters: the Humanoid's hands and inventory, the local Player with its
// custom data, known materials and radial input, and what VisEquipment draws. Plain state that the
// host sets and reads, not the game.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;
using Valheim.UI;

public class Character : MonoBehaviour
{
    // Set by the host to stand for what the character is doing.
    public bool m_inAttack, m_inDodge, m_swimming, m_onGround = true;

    public bool InAttack() => m_inAttack;
    public bool InDodge() => m_inDodge;
    public bool IsSwimming() => m_swimming;
    public bool IsOnGround() => m_onGround;

    public virtual void Message(MessageHud.MessageType type, string msg, int amount = 0, Sprite? icon = null) { }
}

public class Humanoid : Character
{
    public ItemDrop.ItemData? m_rightItem;
    public ItemDrop.ItemData? m_leftItem;
    public Inventory m_inventory = new Inventory();
    public VisEquipment m_visEquipment = null!;

    protected virtual void Awake() => m_visEquipment = gameObject.AddComponent<VisEquipment>();

    public Inventory GetInventory() => m_inventory;

    public ItemDrop.ItemData? GetRightItem() => m_rightItem;

    // Puts a carried item in its hand: a shield or left-handed item in the left, anything else in
    // the right. Refused for an item the inventory doesn't hold.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool EquipItem(ItemDrop.ItemData item, bool triggerEquipEffects = true)
    {
        if (item == null || !m_inventory.ContainsItem(item)) return false;
        if (IsItemEquiped(item)) return true;
        bool left = item.m_shared.m_itemType is ItemDrop.ItemData.ItemType.Shield or ItemDrop.ItemData.ItemType.TwoHandedWeaponLeft;
        ItemDrop.ItemData? previous = left ? m_leftItem : m_rightItem;
        if (previous != null) UnequipItem(previous, false);
        if (left) m_leftItem = item;
        else m_rightItem = item;
        SetupVisEquipment(m_visEquipment, false);
        return true;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UnequipItem(ItemDrop.ItemData item, bool triggerEquipEffects = true)
    {
        if (item == null) return;
        if (m_rightItem == item) m_rightItem = null;
        if (m_leftItem == item) m_leftItem = null;
        SetupVisEquipment(m_visEquipment, false);
    }

    public bool IsItemEquiped(ItemDrop.ItemData item) => item != null && (m_rightItem == item || m_leftItem == item);

    // Hands the models of the equipped items to the visuals, by the hash of their prefab names.
    [MethodImpl(MethodImplOptions.NoInlining)]
    protected void SetupVisEquipment(VisEquipment visEq, bool isRagdoll)
    {
        visEq.SetRightItem(HashOf(m_rightItem), m_rightItem?.m_quality ?? 0);
        visEq.SetLeftItem(HashOf(m_leftItem), 0, m_leftItem?.m_quality ?? 0);
    }

    private static int HashOf(ItemDrop.ItemData? item) => item?.m_dropPrefab != null ? item.m_dropPrefab.name.GetStableHashCode() : 0;
}

public class Player : Humanoid
{
    public static Player? m_localPlayer;

    public Dictionary<string, string> m_customData = new Dictionary<string, string>();
    public bool m_isLoading;
    public CraftingStation? m_currentStation;
    private readonly HashSet<string> m_knownMaterial = new HashSet<string>();

    protected override void Awake()
    {
        base.Awake();
        m_inventory.m_onChanged = OnInventoryChanged;
    }

    private void Update()
    {
        if (this == m_localPlayer) HandleRadialInput();
    }

    // The game's own radial: the radial key opens the main radial.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void HandleRadialInput()
    {
        RadialBase radial = Hud.instance!.m_radialMenu;
        if (ZInput.GetButtonDown("OpenRadial") && !Hud.InRadial() && radial.CanOpen) radial.Open(RadialData.SO.MainGroupConfig);
    }

    // Every item carried makes its name a known material.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnInventoryChanged()
    {
        foreach (ItemDrop.ItemData item in m_inventory.GetAllItems()) m_knownMaterial.Add(item.m_shared.m_name);
    }

    public bool IsKnownMaterial(string name) => m_knownMaterial.Contains(name);

    // Place mode: the item in the right hand has build pieces.
    public bool InPlaceMode() => m_rightItem != null && m_rightItem.m_shared.m_buildPieces;

    public override void Message(MessageHud.MessageType type, string msg, int amount = 0, Sprite? icon = null)
    {
        if (MessageHud.instance) MessageHud.instance!.ShowMessage(type, msg);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SetCraftingStation(CraftingStation station) => m_currentStation = station;

    // A saved character: the number of items, then each item's prefab name and quality.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Load(ZPackage pkg)
    {
        m_isLoading = true;
        try
        {
            m_inventory.RemoveAll();
            for (int count = pkg.ReadInt(); count > 0; count--)
            {
                GameObject? prefab = ObjectDB.instance!.GetItemPrefab(pkg.ReadString());
                int quality = pkg.ReadInt();
                if (prefab == null) continue;
                ItemDrop.ItemData item = prefab.GetComponent<ItemDrop>()!.m_itemData.Clone();
                item.m_quality = quality;
                m_inventory.AddItem(item);
            }
        }
        finally
        {
            m_isLoading = false;
        }
    }
}

public class Inventory
{
    private readonly List<ItemDrop.ItemData> m_inventory = new List<ItemDrop.ItemData>();
    public Action? m_onChanged;

    public List<ItemDrop.ItemData> GetAllItems() => m_inventory;

    public bool ContainsItem(ItemDrop.ItemData item) => m_inventory.Contains(item);

    public void AddItem(ItemDrop.ItemData item)
    {
        m_inventory.Add(item);
        m_onChanged?.Invoke();
    }

    public void RemoveItem(ItemDrop.ItemData item)
    {
        if (m_inventory.Remove(item)) m_onChanged?.Invoke();
    }

    public void RemoveAll()
    {
        m_inventory.Clear();
        m_onChanged?.Invoke();
    }

    // The build menus of the items carried.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void GetAllPieceTables(List<PieceTable> tables)
    {
        foreach (ItemDrop.ItemData item in m_inventory)
        {
            PieceTable? table = item.m_shared.m_buildPieces;
            if (table && !tables.Contains(table!)) tables.Add(table!);
        }
    }
}

// What the character is drawn holding: the hashes of the item prefabs whose models are shown.
public class VisEquipment : MonoBehaviour
{
    public int m_currentRightItemHash, m_currentLeftItemHash;

    public void SetRightItem(int hash, int quality) => m_currentRightItemHash = hash;

    public void SetLeftItem(int hash, int variant, int quality) => m_currentLeftItemHash = hash;
}
