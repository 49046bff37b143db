namespace EverythingsANail;

/// <summary>Turns the hammer from one tool into another by rewriting what it is, once it's already in your hand.</summary>
internal static class ToolSwitcher
{
    /// <summary>The equipped hammer, whichever hand it's in.</summary>
    public static ItemDrop.ItemData? EquippedHammer(Player? player)
    {
        if (!player)
        {
            return null;
        }

        // The right hand is checked first, so it wins if both hands hold a hammer.
        if (Impersonation.IsHammer(player.m_rightItem))
        {
            return player.m_rightItem;
        }

        return Impersonation.IsHammer(player.m_leftItem) ? player.m_leftItem : null;
    }

    public static void Switch(Player? player, ToolInfo? tool)
    {
        ItemDrop.ItemData? hammer = EquippedHammer(player);
        // Choosing the tool already in hand does nothing, avoiding a pointless re-equip.
        if (hammer == null || tool == null || ReferenceEquals(Impersonation.CurrentTool(hammer), tool))
        {
            return;
        }

        // Switching is refused mid-attack, mid-dodge or while swimming off the ground.
        if (player!.InAttack() || player.InDodge() || (player.IsSwimming() && !player.IsOnGround()))
        {
            player.Message(MessageHud.MessageType.Center, "Can't switch tools right now");
            return;
        }

        Impersonation.SetStoredTool(hammer, tool);
        Reequip(player, hammer);
    }

    public static void RevertToHammer(Player? player)
    {
        ItemDrop.ItemData? hammer = EquippedHammer(player);
        if (hammer == null || !Impersonation.IsDisguised(hammer))
        {
            return;
        }

        Impersonation.SetStoredTool(hammer, null);
        Reequip(player, hammer);
    }

    /// <summary>Re-equips the hammer when the tool it's disguised as is no longer available.</summary>
    public static void Revalidate()
    {
        Player player = Player.m_localPlayer;
        ItemDrop.ItemData? hammer = EquippedHammer(player);
        if (hammer == null || !Impersonation.IsDisguised(hammer))
        {
            return;
        }

        // Not null here, because IsDisguised was checked just above.
        ToolInfo current = Impersonation.CurrentTool(hammer)!;
        if (ToolCatalog.IsAvailable(player, current))
        {
            return;
        }

        player!.Message(MessageHud.MessageType.Center, $"{current.DisplayName} isn't allowed here; back to the hammer");
        Reequip(player, hammer);
    }

    private static void Reequip(Player? player, ItemDrop.ItemData hammer)
    {
        // Unequip without effects and re-equip with them, so the player sees a single equip
        // instead of two.
        player!.UnequipItem(hammer, triggerEquipEffects: false);
        if (!player.EquipItem(hammer, triggerEquipEffects: true))
        {
            Plugin.Log.LogWarning($"Couldn't re-equip the hammer as {Impersonation.StoredTool(hammer) ?? "Hammer"}");
        }
    }
}
