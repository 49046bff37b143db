/*
 * Checks whether an item's drop prefab name equals the catalog's hammer prefab name, returning
 * false for a null item or prefab.
 */
namespace EverythingsANail;

internal static partial class Impersonation
{
  public static bool IsHammer(ItemDrop.ItemData item) => item?.m_dropPrefab != null && item.m_dropPrefab.name == ToolCatalog.HammerPrefab;
}
