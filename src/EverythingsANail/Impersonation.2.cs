using System.Collections.Generic;
using System.Reflection;
using HarmonyLib;
using UnityEngine;

namespace EverythingsANail;

// How the hammer pretends to be another tool: its shared data is swapped for a copy of the tool's own (sounds,
// animations, build menu), bearing the hammer's durability, quality, weight, value and variants, so repairing it
// and the inventory behave as they do for the hammer. The disguise exists only on equipped hammers; the hammer's
// own shared data comes back when it's put away, and a copy of a disguised hammer is a plain hammer.
internal static class Impersonation
{
  // Shared data has no copy method of its own; a memberwise clone of the tool's is the disguise's starting point.
  private static readonly MethodInfo s_memberwiseClone = AccessTools.Method(typeof(object), nameof(MemberwiseClone));

  // One disguise per tool, rebuilt when the ObjectDB changes.
  private static readonly Dictionary<string, ItemDrop.ItemData.SharedData> s_disguises = new();
  private static ObjectDB s_disguisesDb;

  // Which tool a disguise stands in for.
  private static readonly Dictionary<ItemDrop.ItemData.SharedData, ToolInfo> s_toolOf = new();

  public const string ToolKey = "ralletro.EverythingsANail.Tool";

  public static bool IsHammer(ItemDrop.ItemData item) => item?.m_dropPrefab != null && item.m_dropPrefab.name == "Hammer";

  public static bool IsDisguised(ItemDrop.ItemData item) => item?.m_shared != null && s_toolOf.ContainsKey(item.m_shared);

  // The tool a hammer currently acts as: the disguise in force if it has one, otherwise the hammer itself.
  public static ToolInfo CurrentTool(ItemDrop.ItemData hammer) =>
    hammer?.m_shared != null && s_toolOf.TryGetValue(hammer.m_shared, out var tool) ? tool : ToolCatalog.Hammer;

  /// <summary>
  /// Null when nothing is recorded, which Disguise treats as the plain hammer.
  /// </summary>
  public static string StoredTool(ItemDrop.ItemData hammer) =>
    hammer.m_customData.TryGetValue(ToolKey, out var prefab) ? prefab : null;

  public static void SetStoredTool(ItemDrop.ItemData hammer, ToolInfo tool)
  {
    if (tool == null || tool.IsHammer) hammer.m_customData.Remove(ToolKey); // The default: nothing to record.
    else hammer.m_customData[ToolKey] = tool.Prefab;
  }

  public static void Disguise(Player player, ItemDrop.ItemData hammer)
  {
    // Restoring first also drops a disguise whose tool is no longer allowed, since the next check
    // may return early.
    Restore(hammer); // Never swap over an existing disguise.

    var tool = ToolCatalog.Get(StoredTool(hammer));
    // Unknown, disallowed or never owned tools leave the plain hammer in place.
    if (tool == null || tool.IsHammer || !ToolCatalog.IsAvailable(player, tool)) return; // As you left it.

    hammer.m_shared = GetDisguise(tool, hammer);
  }

  public static void Restore(ItemDrop.ItemData item)
  {
    if (!IsDisguised(item)) return;
    var hammerDrop = item.m_dropPrefab ? item.m_dropPrefab.GetComponent<ItemDrop>() : null;
    // Only when the drop prefab is found; otherwise the item keeps the disguise.
    if (hammerDrop) item.m_shared = hammerDrop.m_itemData.m_shared;
  }

  private static ItemDrop.ItemData.SharedData GetDisguise(ToolInfo tool, ItemDrop.ItemData hammer)
  {
    // The ObjectDB changes with the world, so a shared data cached for the last world isn't handed out for this one.
    if (s_disguisesDb != ObjectDB.instance) { s_disguises.Clear(); s_disguisesDb = ObjectDB.instance; }
    // Cached per prefab, so every hammer disguised as one tool shares one SharedData and one
    // composed icon.
    if (s_disguises.TryGetValue(tool.Prefab, out var cached)) return cached;

    var hammerData = hammer.m_dropPrefab.GetComponent<ItemDrop>().m_itemData.m_shared;
    // A copy of the tool's shared data (keeping its sounds, animations and build menu) with the hammer's durability,
    // quality, weight, value and variants, so repairing and trading it treat it as the hammer.
    var disguise = (ItemDrop.ItemData.SharedData)s_memberwiseClone.Invoke(tool.Shared, null);
    disguise.m_maxDurability = hammerData.m_maxDurability;
    disguise.m_durabilityPerLevel = hammerData.m_durabilityPerLevel;
    disguise.m_useDurability = hammerData.m_useDurability;
    disguise.m_canBeReparied = hammerData.m_canBeReparied;
    disguise.m_destroyBroken = hammerData.m_destroyBroken;
    disguise.m_maxQuality = hammerData.m_maxQuality;
    disguise.m_weight = hammerData.m_weight;
    disguise.m_scaleWeightByQuality = hammerData.m_scaleWeightByQuality;
    disguise.m_teleportable = hammerData.m_teleportable;
    disguise.m_value = hammerData.m_value;
    disguise.m_variants = hammerData.m_variants;

    // The tool's icon with the hammer's in the corner, or the hammer's own if the tool has none.
    var hammerIcon = hammerData.m_icons != null && hammerData.m_icons.Length > 0 ? hammerData.m_icons[0] : null;
    var badged = IconBadge.Compose(tool.Icon, hammerIcon);
    // Compose returns the tool's icon unchanged when the hammer has none, and null only when the
    // tool has no icon.
    disguise.m_icons = new[] { badged ? badged : hammerIcon };
    s_disguises[tool.Prefab] = disguise;
    // s_toolOf is never cleared, so disguises from earlier ObjectDBs stay recognized as disguised.
    s_toolOf[disguise] = tool;
    return disguise;
  }
}
