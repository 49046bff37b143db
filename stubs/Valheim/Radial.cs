// Stand-in for the game's radial menu (Valheim.UI): configs that fill it with elements, group
// elements that open another config, and the input it reads each frame (interact, secondary,
// back). It keeps its elements in a list for the host to print; it draws nothing. Not the game.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.UI;

namespace Valheim.UI
{
    public interface IRadialConfig
    {
        string LocalizedName { get; }
        Sprite Sprite { get; }
        void InitRadialConfig(RadialBase radial);
    }

    public class OpenRadialConfig : ScriptableObject
    {
        public string LocalizedName => "";
        public Sprite Sprite => null!;
    }

    public class RadialMenuElement : MonoBehaviour
    {
        public string Name = "";
        public string SubTitle = "";
        public float Activated;
        public Func<bool>? Interact;
        public Func<bool>? CloseOnInteract;
        public Func<RadialBase, int, bool>? TryOpenSubRadial;
    }

    public class GroupElement : RadialMenuElement
    {
        public Image Icon = null!;

        private void Awake() => Icon = new GameObject("Icon").AddComponent<Image>();

        // Makes the element open the config, with the way back to backConfig.
        public void Init(IRadialConfig config, IRadialConfig backConfig, RadialBase radial)
        {
            Name = config.LocalizedName;
            Interact = () =>
            {
                radial.QueuedOpen(config, backConfig);
                return true;
            };
            CloseOnInteract = () => false;
            TryOpenSubRadial = (menu, index) =>
            {
                menu.BackIndex = index;
                menu.QueuedOpen(config, backConfig);
                return true;
            };
        }
    }

    public class RadialData : ScriptableObject
    {
        private static RadialData? s_so;

        public GroupElement GroupElement = null!;
        public IRadialConfig MainGroupConfig = null!;

        public static RadialData SO => s_so ??= new RadialData
        {
            GroupElement = new GameObject("GroupElement").AddComponent<GroupElement>(),
            MainGroupConfig = new MainGroupConfig(),
        };
    }

    // The game's main radial: one element per carried item, which equips it.
    public sealed class MainGroupConfig : IRadialConfig
    {
        public string LocalizedName => "Main";
        public Sprite Sprite => null!;

        public void InitRadialConfig(RadialBase radial)
        {
            var elements = new List<RadialMenuElement>();
            foreach (ItemDrop.ItemData item in Player.m_localPlayer!.GetInventory().GetAllItems())
            {
                GroupElement element = UnityEngine.Object.Instantiate(RadialData.SO.GroupElement);
                element.Name = Localization.instance.Localize(item.m_shared.m_name);
                element.Icon.sprite = item.m_shared.m_icons.FirstOrDefault();
                element.Interact = () => Player.m_localPlayer!.EquipItem(item);
                element.CloseOnInteract = () => true;
                elements.Add(element);
            }
            radial.ConstructRadial(elements);
        }
    }

    public class RadialBase : MonoBehaviour
    {
        private IRadialConfig? m_queued, m_queuedBack;
        private readonly Stack<IRadialConfig> m_backConfigs = new Stack<IRadialConfig>();

        public bool Active { get; private set; }
        public bool CanOpen { get; set; } = true;
        public IRadialConfig? CurrentConfig { get; private set; }
        public List<RadialMenuElement> Elements { get; private set; } = new List<RadialMenuElement>();
        public int Selected { get; set; }
        public int BackIndex { get; set; }
        public bool ShouldAnimateIn { get; set; }
        public Action<float>? OnInteractionDelay { get; set; }
        public Func<bool>? GetBack { get; set; }
        public Func<bool>? GetOpenThrowMenu { get; set; }
        public Func<bool>? GetThrow { get; set; }

        // A radial can't come up over place mode.
        public bool InRadialBlockingPlaceMode
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => Player.m_localPlayer && Player.m_localPlayer!.InPlaceMode();
        }

        public void Open(IRadialConfig config, IRadialConfig? backConfig = null)
        {
            if (!Active)
            {
                if (InRadialBlockingPlaceMode) return;
                Active = true;
                m_backConfigs.Clear();
                GetBack = () => ZInput.GetButtonUp("JoyRadialBack") || ZInput.GetButtonDown("RadialBack");
                GetOpenThrowMenu = () => ZInput.GetButtonUp("RadialSecondaryInteract") || ZInput.GetButtonUp("JoyRadialSecondaryInteract");
                GetThrow = () => ZInput.GetButtonUp("RadialSecondaryInteract") || ZInput.GetButtonUp("JoyRadialSecondaryInteract");
            }
            if (backConfig != null) m_backConfigs.Push(backConfig);
            CurrentConfig = config;
            config.InitRadialConfig(this);
            if (Hud.instance) Hud.instance!.m_radialHints.UpdateRadialHints(this);
        }

        // Opened on the next frame.
        public void QueuedOpen(IRadialConfig config, IRadialConfig backConfig)
        {
            m_queued = config;
            m_queuedBack = backConfig;
        }

        public void ConstructRadial(List<RadialMenuElement> elements)
        {
            Elements = elements;
            Selected = 0;
        }

        public void Close()
        {
            Active = false;
            CurrentConfig = null;
            Elements = new List<RadialMenuElement>();
            m_queued = null;
        }

        private void Update()
        {
            if (!Active) return;
            if (m_queued != null)
            {
                IRadialConfig config = m_queued;
                m_queued = null;
                Open(config, m_queuedBack);
                return;
            }

            RadialMenuElement? element = Selected >= 0 && Selected < Elements.Count ? Elements[Selected] : null;
            if (GetBack?.Invoke() == true) Back();
            else if (element != null && GetOpenThrowMenu?.Invoke() == true && element.TryOpenSubRadial != null) element.TryOpenSubRadial(this, Selected);
            else if (element != null && GetThrow?.Invoke() == true)
            {
                System.Console.WriteLine("Thrown: " + element.Name);
                Close();
            }
            else if (element != null && ZInput.GetButtonDown("RadialInteract") && element.Interact?.Invoke() == true && element.CloseOnInteract?.Invoke() != false) Close();
        }

        // Back to the config that opened this one, with the element that opened it selected.
        private void Back()
        {
            if (m_backConfigs.Count == 0)
            {
                Close();
                return;
            }
            IRadialConfig back = m_backConfigs.Pop();
            CurrentConfig = back;
            back.InitRadialConfig(this);
            Selected = BackIndex;
            if (Hud.instance) Hud.instance!.m_radialHints.UpdateRadialHints(this);
        }
    }
}
