/*
 * Changes the hammer-like item in either hand into another tool and back. It stores the choice
 * through Impersonation, then unequips and re-equips the item so that equipping picks up the
 * stored tool. Switch and RevertToHammer act on the equipped hammer. Revalidate checks both hands
 * of the local player and re-equips any disguise whose item is no longer a hammer or whose tool is
 * no longer available. The right hand is checked before the left.
 */
namespace EverythingsANail
{
    // Turns the equipped hammer into (and out of) a tool.
    internal static class ToolSwitcher
    {
        // The player's equipped hammer(-like item), if any.
        public static ItemDrop.ItemData EquippedHammer(Player player)
        {
            // The right hand wins when both hands hold a hammer-like item. Returns null when there
            // is no player.
            return player
                ? Hammers.Is(player.m_rightItem)
                    ? player.m_rightItem
                    : Hammers.Is(player.m_leftItem)
                        ? player.m_leftItem
                        : null
                : null;
        }

        public static void Switch(Player player, ToolInfo tool)
        {
            ItemDrop.ItemData hammer = EquippedHammer(player);
            // Nothing to do without a hammer or a tool, or when that tool is already current.
            if (hammer == null || tool == null || Impersonation.CurrentTool(hammer) == tool)
            {
                return;
            }

            // Not while attacking, dodging or swimming.
            if (player.InAttack() || player.InDodge() || player.IsSwimming() && !player.IsOnGround())
            {
                // The check above blocks swimming only while the player is off the ground, because
                // && binds tighter than ||.
                player.Message(MessageHud.MessageType.Center, "Can't switch tools right now");
                return;
            }

            // The tool is stored before Reequip, so equipping reads the new choice.
            Impersonation.SetStoredTool(hammer, tool);
            Reequip(player, hammer);
        }

        // Drop back to the plain hammer.
        public static void RevertToHammer(Player player)
        {
            ItemDrop.ItemData hammer = EquippedHammer(player);
            if (hammer == null || !Impersonation.IsDisguised(hammer))
            {
                return;
            }

            // Storing null clears the disguise, so the re-equip gives back the plain hammer.
            Impersonation.SetStoredTool(hammer, null);
            Reequip(player, hammer);
        }

        // The settings can change, and a load brings a stored tool the player may no longer be allowed.
        public static void Revalidate()
        {
            Player player = Player.m_localPlayer;
            if (!player)
            {
                return;
            }

            foreach (ItemDrop.ItemData item in new[] { player.m_rightItem, player.m_leftItem })
            {
                // Undisguised items need no check.
                if (!Impersonation.IsDisguised(item))
                {
                    continue;
                }

                // An item that no longer counts as a hammer, for example after OtherHammers drops
                // it, is only re-equipped. Its stored tool is left unchanged.
                if (!Hammers.Is(item))
                {
                    Reequip(player, item);
                    continue;
                }

                ToolInfo tool = Impersonation.CurrentTool(item);
                // Availability covers both the rules and the unlock check, so losing an unlock
                // also sends the item back.
                if (!ToolCatalog.IsAvailable(player, tool))
                {
                    player.Message(MessageHud.MessageType.Center, tool.DisplayName
                        + " isn't allowed here; back to " + ToolCatalog.Own(item).DisplayName);
                    Reequip(player, item);
                }
            }
        }

        // Unequip the item and equip it again.
        private static void Reequip(Player player, ItemDrop.ItemData hammer)
        {
            // A failed equip is only logged, naming the stored tool or "Hammer".
            player.UnequipItem(hammer, false);
            if (!player.EquipItem(hammer))
            {
                Plugin.Log.LogWarning("Couldn't re-equip the hammer as " + (Impersonation.StoredTool(hammer) ?? "Hammer"));
            }
        }
    }
}
