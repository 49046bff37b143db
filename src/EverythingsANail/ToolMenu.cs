/*
 * Builds the hammer's radial menu on top of the game's radial UI. TryOpen, called on input, opens
 * a ToolsOpenConfig, which installs the input overrides and opens TopConfig. TopConfig shows one
 * element per tool group plus a main-menu element, and a group with several tools opens a
 * GroupConfig that lists them all. Both configs rebuild their lists from ToolCatalog each time
 * they open, and picking an element calls ToolSwitcher.Switch for the local player. The main-menu
 * icon is drawn once in code and cached.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Valheim.UI;

namespace EverythingsANail
{
    // The radial menu listing the tools the hammer can become, with an element leading to the game's
    // main menu.
    internal static class ToolMenu
    {
        /// <summary>
        /// Created once and reused. Unity's bool test makes it be recreated if the object has been
        /// destroyed.
        /// </summary>
        private static ToolsOpenConfig s_openConfig;
        private static Sprite s_mainMenuIcon;

        // True while TryOpen is opening the radial.
        public static bool Opening { get; private set; }

        // True for our own menus.
        public static bool IsOurs(IRadialConfig config) => config is TopConfig or GroupConfig;

        // Open our menu when the radial button is used with a hammer equipped; returns whether it was handled.
        public static bool TryOpen(Player player)
        {
            // Not handled when a radial is already up or nothing hammer-like is equipped, which
            // leaves the input to the caller.
            if (Hud.InRadial() || ToolSwitcher.EquippedHammer(player) == null)
            {
                return false;
            }

            // A press of the radial key, or holding the gamepad radial button outside placement mode.
            bool openNow = ZInput.GetButtonDown("OpenRadial");
            bool openSlow = !player.InPlaceMode()
                && !ZInput.GetButton("JoyAltKeys")
                && ZInput.GetButtonPressedTimer("JoyRadial") > 0.33f;
            if (!openNow && !openSlow)
            {
                return false;
            }

            RadialBase radial = Hud.instance.m_radialMenu;
            // A blocked radial is forced open only for a direct key press. A held gamepad button
            // then does nothing here.
            if (!radial.CanOpen)
            {
                if (!openNow)
                {
                    return false;
                }

                radial.CanOpen = true;
            }

            // With the piece selection showing, the press is reported as handled without opening
            // anything.
            if (Hud.IsPieceSelectionVisible())
            {
                return true;
            }

            if (!s_openConfig)
            {
                s_openConfig = ScriptableObject.CreateInstance<ToolsOpenConfig>();
            }
            // Opening stays set for the duration of Open, so code reached during that call can
            // tell this opening from others. The finally clears it even if Open throws.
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

        // On our menus the back and secondary buttons work our way, and there is no throw action.
        public static void OverrideInput(RadialBase radial)
        {
            // The original delegates are captured first, so the game's other menus keep their
            // behaviour through them.
            Func<bool> back = radial.GetBack;
            Func<bool> openSubMenu = radial.GetOpenThrowMenu;
            Func<bool> secondary = radial.GetThrow;

            // On the top menu, back reacts only to the release of the gamepad back button.
            // Elsewhere the original check applies.
            radial.GetBack = () => radial.CurrentConfig is TopConfig
                ? ZInput.GetButtonUp("JoyRadialBack")
                : back != null && back();
            // On the top menu, releasing either secondary-interact button opens a group's submenu.
            // Inside a group this is always false, so no deeper menu opens.
            radial.GetOpenThrowMenu = () => radial.CurrentConfig is TopConfig
                ? ZInput.GetButtonUp("RadialSecondaryInteract") || ZInput.GetButtonUp("JoyRadialSecondaryInteract")
                : !(radial.CurrentConfig is GroupConfig) && openSubMenu != null && openSubMenu();
            // Our menus never throw. Other menus fall back to the original throw check.
            radial.GetThrow = () => !IsOurs(radial.CurrentConfig) && secondary != null && secondary();
        }

        /// <summary>
        /// more is how many other tools share the group and only adds a subtitle hint. Reference
        /// equality with current marks the tool in hand, which sets Activated and the "In hand"
        /// subtitle.
        /// </summary>
        public static RadialMenuElement CreateToolElement(ToolInfo tool, ToolInfo current, int more)
        {
            GroupElement element = UnityEngine.Object.Instantiate(RadialData.SO.GroupElement);
            element.Name = tool.DisplayName;

            var parts = new List<string>();
            if (tool == current)
            {
                parts.Add("In hand");
            }
            if (more > 0)
            {
                parts.Add(string.Format("Right-click: {0} more", more));
            }
            element.SubTitle = string.Join("  ·  ", parts);

            // A null Icon leaves the sprite empty and, through Unity's object-to-bool conversion,
            // hides the icon object.
            element.Icon.sprite = tool.Icon;
            element.Icon.gameObject.SetActive(tool.Icon);

            // Player.m_localPlayer is read at click time, not when the element is built.
            element.Interact = () =>
            {
                ToolSwitcher.Switch(Player.m_localPlayer, tool);
                return true;
            };
            element.CloseOnInteract = () => true;
            element.Activated = tool == current ? 1f : 0f;

            return element;
        }

        public static Sprite MainMenuIcon
        {
            get
            {
                if (s_mainMenuIcon)
                {
                    return s_mainMenuIcon;
                }

                // A dot ringed by six smaller ones, white on transparent at 128px.
                var blobs = new List<(Vector2 Center, float Radius)> { (new(64f, 64f), 13f) };
                // Six dots 60° apart, starting straight up at π/2, each 42px from the centre. For
                // example, i = 1 gives 150° and a centre near (27.6, 85).
                for (int i = 0; i < 6; i++)
                {
                    float angle = Mathf.PI / 2f + i * Mathf.PI / 3f;
                    blobs.Add((new(64f + Mathf.Cos(angle) * 42f, 64f + Mathf.Sin(angle) * 42f), 11f));
                }

                var texture = new Texture2D(128, 128, TextureFormat.RGBA32, false) { name = nameof(EverythingsANail) + "_MainMenu" };
                var pixels = new Color32[128 * 128];
                for (int y = 0; y < 128; y++)
                {
                    for (int x = 0; x < 128; x++)
                    {
                        var point = new Vector2(x + 0.5f, y + 0.5f);
                        // Coverage ramps across a one-pixel band at each dot's edge, which
                        // anti-aliases the circles. A pixel centre at distance r is half covered,
                        // at r − 0.5 fully covered and at r + 0.5 not at all. Taking the max over
                        // the dots merges them.
                        float coverage = blobs.Max(dot => Mathf.Clamp01(dot.Radius + 0.5f - Vector2.Distance(point, dot.Center)));
                        pixels[y * 128 + x] = new Color32(255, 255, 255, (byte)(coverage * 255));
                    }
                }
                texture.SetPixels32(pixels);
                texture.Apply();

                // The pivot is at the centre. The sprite is cached, so the texture is built only
                // once while the sprite lives.
                s_mainMenuIcon = Sprite.Create(texture, new Rect(0, 0, 128, 128), new Vector2(0.5f, 0.5f));
                s_mainMenuIcon.name = texture.name;
                return s_mainMenuIcon;
            }
        }

        // What the hammer's disguised as right now.
        public static ToolInfo CurrentTool()
        {
            return Impersonation.CurrentTool(ToolSwitcher.EquippedHammer(Player.m_localPlayer));
        }

        // What the local player can turn the equipped hammer into, one list per group.
        public static List<List<ToolInfo>> AvailableGroups()
        {
            Player player = Player.m_localPlayer;
            // Passing the equipped item's own entry keeps that entry offered and puts its group
            // first.
            return ToolCatalog.AvailableGroups(player, ToolCatalog.Own(ToolSwitcher.EquippedHammer(player)));
        }
    }

    // Opened by the radial key; sets up the input and hands over to the tool list.
    internal sealed class ToolsOpenConfig : OpenRadialConfig, IRadialConfig
    {
        public void InitRadialConfig(RadialBase radial)
        {
            radial.OnInteractionDelay = delay => PlayerController.SetTakeInputDelay(delay);
            radial.ShouldAnimateIn = true;
            // The overrides go in before TopConfig opens, so the top menu already uses this back
            // and secondary handling.
            ToolMenu.OverrideInput(radial);
            radial.Open(new TopConfig(), null);
        }
    }

    // The top menu: one element per tool group, then the way to the main menu.
    internal sealed class TopConfig : IRadialConfig
    {
        public string LocalizedName => "Tools";
        public Sprite Sprite => null;

        public void InitRadialConfig(RadialBase radial)
        {
            ToolInfo current = ToolMenu.CurrentTool();
            var elements = new List<RadialMenuElement>();

            foreach (List<ToolInfo> group in ToolMenu.AvailableGroups())
            {
                // The element shows the tool in hand when it belongs to this group, otherwise the
                // group's best-ranked tool. The count passed on leaves out that face tool.
                ToolInfo face = group.Contains(current) ? current : group[0];
                RadialMenuElement element = ToolMenu.CreateToolElement(face, current, group.Count - 1);
                if (group.Count > 1)
                {
                    // Only groups with more than one tool get a submenu. BackIndex records which
                    // element opened it.
                    string key = face.Group;
                    element.TryOpenSubRadial = (menu, index) =>
                    {
                        menu.BackIndex = index;
                        menu.QueuedOpen(new GroupConfig(key), this);
                        return true;
                    };
                }
                elements.Add(element);
            }

            GroupElement mainMenu = UnityEngine.Object.Instantiate(RadialData.SO.GroupElement);
            // Initialising with the game's main group config makes this element open the standard
            // radial from inside ours.
            mainMenu.Init(RadialData.SO.MainGroupConfig, this, radial);
            mainMenu.Name = "Main menu";
            mainMenu.Icon.sprite = ToolMenu.MainMenuIcon;
            mainMenu.Icon.gameObject.SetActive(true);
            elements.Add(mainMenu);

            radial.ConstructRadial(elements);
        }
    }

    // Every tool of one group.
    internal sealed class GroupConfig : IRadialConfig
    {
        private readonly string m_group;   // The tool group this menu lists.

        public GroupConfig(string group) => m_group = group;

        /// <summary>
        /// The raw group key is the title, for example "Mining", or a prefab name for a building
        /// tool.
        /// </summary>
        public string LocalizedName => m_group;
        public Sprite Sprite => null;

        public void InitRadialConfig(RadialBase radial)
        {
            ToolInfo current = ToolMenu.CurrentTool();
            // Looked up again on each open, so the list follows the current rules. A group that
            // has since disappeared gives an empty menu.
            List<ToolInfo> tools = ToolMenu.AvailableGroups().FirstOrDefault(group => group[0].Group == m_group)
                ?? new List<ToolInfo>();
            radial.ConstructRadial(tools.Select(tool => ToolMenu.CreateToolElement(tool, current, 0)).ToList());
        }
    }
}
