using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Object = UnityEngine.Object;
using UI = Valheim.UI.RadialBase;

namespace EverythingsANail;

/// <summary>The two-tier choice itself: which group, then which variant.</summary>
internal static class ToolMenu
{
    private static ToolsOpenConfig? s_openConfig;

    public static bool Opening { get; private set; }

    public static bool IsOurs(Valheim.UI.IRadialConfig? config) => config is TopConfig || config is GroupConfig;

    /// <summary>
    /// Replaces the radial's back, sub-menu and throw inputs while one of our menus is showing.
    /// </summary>
    public static void OverrideInput(UI radial)
    {
        // The radial's own inputs are captured first so menus other than ours keep their normal
        // behaviour.
        Func<bool>? back = radial.GetBack;
        Func<bool>? openSubMenu = radial.GetOpenThrowMenu;
        Func<bool>? secondary = radial.GetThrow;
        // On the top level back listens only to the controller button; deeper down the original
        // handler applies.
        radial.GetBack = () => radial.CurrentConfig is TopConfig ? ZInput.GetButtonUp("JoyRadialBack") : back != null && back();
        radial.GetOpenThrowMenu = () => radial.CurrentConfig switch
        {
            TopConfig => ZInput.GetButtonUp("RadialSecondaryInteract") || ZInput.GetButtonUp("JoyRadialSecondaryInteract"),
            GroupConfig => false,
            _ => openSubMenu != null && openSubMenu(),
        };
        // Throwing is disabled inside our menus, so the secondary input only opens sub-menus.
        radial.GetThrow = () => !IsOurs(radial.CurrentConfig) && secondary != null && secondary();
    }

    public static Valheim.UI.RadialMenuElement CreateToolElement(ToolInfo tool, ToolInfo? current, int more)
    {
        Valheim.UI.GroupElement element = Object.Instantiate(Valheim.UI.RadialData.SO.GroupElement);
        element.Name = tool.DisplayName;

        var hints = new List<string>();
        // Reference comparison: catalog entries are shared instances, so this matches the tool
        // currently in hand.
        if (tool == current)
        {
            hints.Add("In hand");
        }

        if (more > 0)
        {
            hints.Add($"Right-click: {more} more");
        }

        element.SubTitle = string.Join("  ·  ", hints);
        element.Icon.sprite = tool.Icon;
        // Tools with no icon hide the image rather than show an empty frame.
        element.Icon.gameObject.SetActive(tool.Icon != null);
        element.Interact = () =>
        {
            ToolSwitcher.Switch(Player.m_localPlayer, tool);
            return true;
        };
        element.CloseOnInteract = () => true;
        element.Activated = tool == current ? 1f : 0f;
        return element;
    }

    /// <summary>Drawn at runtime: a dot in the middle with six around it.</summary>
    public static Sprite MainMenuIcon
    {
        get
        {
            if (s_mainMenuIcon)
            {
                return s_mainMenuIcon;
            }

            // Centre dot radius 13 at (64, 64); six dots of radius 11 sit 42 pixels out, 60
            // degrees apart, starting straight up.
            var dots = new List<(Vector2 Center, float Radius)> { (new Vector2(64, 64), 13f) };
            for (var i = 0; i < 6; i++)
            {
                var angle = (Mathf.PI / 2f) + (i * Mathf.PI / 3f);
                dots.Add((new Vector2(64 + (Mathf.Cos(angle) * 42f), 64 + (Mathf.Sin(angle) * 42f)), 11f));
            }

            var texture = new Texture2D(128, 128, TextureFormat.RGBA32, false) { name = MyPluginInfo.PLUGIN_NAME + "_MainMenu" };
            var pixels = new Color32[128 * 128];
            for (var row = 0; row < 128; row++)
            {
                for (var col = 0; col < 128; col++)
                {
                    var point = new Vector2(col + 0.5f, row + 0.5f);
                    // One pixel of soft edge: alpha is 1 inside a dot, 0 beyond it, and fades
                    // across the half-pixel on each side of the rim.
                    var strength = dots.Max(dot => Mathf.Clamp01(dot.Radius + 0.5f - Vector2.Distance(point, dot.Center)));
                    pixels[(row * 128) + col] = new Color32(255, 255, 255, (byte)(strength * 255f));
                }
            }

            texture.SetPixels32(pixels);
            texture.Apply();
            s_mainMenuIcon = Sprite.Create(texture, new Rect(0, 0, 128, 128), new Vector2(0.5f, 0.5f), 100f);
            s_mainMenuIcon.name = texture.name;
            return s_mainMenuIcon;
        }
    }

    /// <summary>
    /// Built once and reused for later menu openings.
    /// </summary>
    private static Sprite? s_mainMenuIcon;

    public static ToolInfo? CurrentTool() => Impersonation.CurrentTool(ToolSwitcher.EquippedHammer(Player.m_localPlayer));

    public static bool TryOpen(Player player)
    {
        // Only works with a hammer in hand and no other radial already open.
        if (Hud.InRadial() || ToolSwitcher.EquippedHammer(player) == null)
        {
            return false;
        }

        bool keyboard = ZInput.GetButtonDown("OpenRadial");
        // The controller has to be held for over a third of a second, and not in build mode, where
        // the button belongs to the piece menu.
        bool controller = !player.InPlaceMode() && !ZInput.GetButton("JoyAltKeys") && ZInput.GetButtonPressedTimer("JoyRadial") > 0.33f;
        if (!keyboard && !controller)
        {
            return false;
        }

        Valheim.UI.RadialBase radial = Hud.instance.m_radialMenu;
        if (!radial.CanOpen)
        {
            // A blocked radial is forced open only for the keyboard key; a held controller button
            // is let through.
            if (!keyboard)
            {
                return false;
            }

            radial.CanOpen = true;
        }

        // The piece menu shares the key and isn't ours to take over.
        if (Hud.IsPieceSelectionVisible())
        {
            // Returns true so the caller treats the key as handled and doesn't open anything else
            // over the piece menu.
            return true;
        }

        if (!s_openConfig)
        {
            s_openConfig = ScriptableObject.CreateInstance<ToolsOpenConfig>();
        }

        // Opening is raised only for the length of this call so patches can tell our opening from
        // the game's own.
        Opening = true;
        try
        {
            radial.Open(s_openConfig, null);
        }
        finally
        {
            Opening = false;
        }

        return true;
    }
}

internal sealed class ToolsOpenConfig : OpenRadialConfig, Valheim.UI.IRadialConfig
{
    public void InitRadialConfig(UI radial)
    {
        radial.OnInteractionDelay = delay => PlayerController.SetTakeInputDelay(delay);
        radial.ShouldAnimateIn = true;
        ToolMenu.OverrideInput(radial);
        radial.Open(new TopConfig(), null);
    }
}

internal sealed class TopConfig : Valheim.UI.IRadialConfig
{
    public string LocalizedName => "Tools";

    public Sprite? Sprite => null;

    public void InitRadialConfig(UI radial)
    {
        ToolInfo? current = ToolMenu.CurrentTool();
        var elements = new List<Valheim.UI.RadialMenuElement>();
        foreach (List<ToolInfo> group in ToolCatalog.AvailableGroups(Player.m_localPlayer))
        {
            // The tool in hand represents its group when present, otherwise the highest-ranked
            // variant.
            ToolInfo first = group.Contains(current) ? current! : group[0];
            // The count excludes the one shown, so a group of 3 shows "2 more".
            Valheim.UI.RadialMenuElement element = ToolMenu.CreateToolElement(first, current, group.Count - 1);
            if (group.Count > 1)
            {
                var groupKey = first.Group;
                // Secondary (right-click) opens the variants, and hands back here rather than further down.
                element.TryOpenSubRadial = (menu, index) =>
                {
                    menu.BackIndex = index;
                    menu.QueuedOpen(new GroupConfig(groupKey), this);
                    return true;
                };
            }

            elements.Add(element);
        }

        Valheim.UI.GroupElement mainMenu = Object.Instantiate(Valheim.UI.RadialData.SO.GroupElement);
        mainMenu.Init(Valheim.UI.RadialData.SO.MainGroupConfig, this, radial);
        mainMenu.Name = "Main menu";
        mainMenu.Icon.sprite = ToolMenu.MainMenuIcon;
        mainMenu.Icon.gameObject.SetActive(true);
        elements.Add(mainMenu);

        radial.ConstructRadial(elements);
    }
}

internal sealed class GroupConfig : Valheim.UI.IRadialConfig
{
    public GroupConfig(string group) => m_group = group;

    public string LocalizedName => m_group;

    public Sprite? Sprite => null;

    public void InitRadialConfig(UI radial)
    {
        ToolInfo? current = ToolMenu.CurrentTool();
        // The group is looked up again on opening, so a tool that became unavailable meanwhile is
        // left out; an empty group gives an empty menu.
        List<ToolInfo> group = ToolCatalog.AvailableGroups(Player.m_localPlayer).FirstOrDefault(group => group[0].Group == m_group) ?? [];
        radial.ConstructRadial(group.Select(tool => ToolMenu.CreateToolElement(tool, current, 0)).ToList());
    }

    private readonly string m_group;
}
