using UnityEngine;

namespace EverythingsANail;

// One thing the hammer could stand in for.
internal sealed class ToolInfo
{
  public string Prefab;
  public ItemDrop.ItemData.SharedData Shared;
  public ToolCategories Category;
  public string Group;
  public float Rank;
  public bool IsHammer => Prefab == "Hammer";
  /// <summary>
  /// Localized each time it's read, so it follows the current language.
  /// </summary>
  public string DisplayName => Localization.instance.Localize(Shared.m_name);
  public Sprite Icon => Shared.m_icons != null && Shared.m_icons.Length > 0 ? Shared.m_icons[0] : null;
}
