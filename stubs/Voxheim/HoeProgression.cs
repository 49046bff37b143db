// Stand-in for the Voxheim mod: hoe levels and the durability a terrain placement costs at each
// level. Only what EverythingsANail reaches by reflection; plain, not that mod.
using System;
using BepInEx;

namespace Voxheim.Unity
{
    [BepInPlugin("com.bogey.voxheim", "Voxheim", "1.0.0")]
    public class VoxheimPlugin : BaseUnityPlugin
    {
        private void Awake() => HoeProgression.Init();
    }

    public static class HoeProgression
    {
        private static ItemDrop.ItemData.SharedData? s_hoeShared;
        private static float s_baseDrain;
        private static bool s_overriding;

        // The hoe's data from the ObjectDB, and its drain as the game sets it.
        internal static void Init()
        {
            s_hoeShared = ObjectDB.instance!.GetItemPrefab("Hoe")!.GetComponent<ItemDrop>()!.m_itemData.m_shared;
            s_baseDrain = s_hoeShared.m_useDurabilityDrain;
        }

        // The level of the hoe in the right hand: its quality, or 0 when the right item doesn't use
        // the hoe's build pieces.
        public static int GetLevel(Player player)
        {
            ItemDrop.ItemData? item = player.GetRightItem();
            return item != null && s_hoeShared != null && item.m_shared.m_buildPieces == s_hoeShared.m_buildPieces ? item.m_quality : 0;
        }

        // While a terrain placement is paid, the hoe drains its base drain times its level.
        public static void BeginPlacementCostOverride(Player player)
        {
            if (s_overriding) throw new InvalidOperationException("A placement cost override is already running");
            s_overriding = true;
            s_hoeShared!.m_useDurabilityDrain = s_baseDrain * Math.Max(GetLevel(player), 1);
        }

        public static void EndPlacementCostOverride()
        {
            s_overriding = false;
            s_hoeShared!.m_useDurabilityDrain = s_baseDrain;
        }
    }
}
