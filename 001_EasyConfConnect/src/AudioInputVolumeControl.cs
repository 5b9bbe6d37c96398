using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using EasyConfConnectLibV2.Net.Models;
using GlobalSharedDataLib.GalmeTo.Models.Enums;
using GalmeTo;
using NameSpaceSynopticEditor;
using NAudio.CoreAudioApi;
using EasyConfConnect;
using GlobalObjects = EasyConfConnectLibV2.Net.Models.GlobalObjects;
using VolumeAction = GalmeTo.ConnectVolumeControlClickType;

/// <summary>
/// Microphone button that, when expanded, grows a panel upward holding an input volume gauge and a
/// mute indicator. The slider level uses the 0..85 device range plus an extra band up to maxLevel
/// that is kept only in the preferred volume setting.
/// </summary>
internal sealed class AudioInputVolumeControl : IconObjectBase
{
    private int panelX; // IconObject.Location.X
    private int panelY;
    private int panelWidth; // IconObject.Size.Width
    private int panelHeight;
    private MMDevice inputDevice; // Audio input device

    // Si vrai, le controle est en mode affiché uniquement le bouton microphone.
    // Si faux, le controle est en mode affiché avec les controles de volume.
    private bool collapsed = true;

    // La liste des éléments cliquables du contrôle.
    private List<RegionInfo> regions = new List<RegionInfo>();
    public readonly int HeaderHeight = 20;
    public readonly int BodyHeight = 230; // Hauteur de la zone des valeurs de volume
    public readonly int Padding = 25; // Dimension (=hauteur ou largeur) des flèches des contrôles de volume
    public readonly int ItemSpacing = 12; // Espace en pixels entre la bordure du composant et le début de la flèche ou du curseur de volume

    // La valeur de déplacement du curseur de volume
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private float level = 60f;

    // La valeur minimale du volume
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private float minLevel = 0f;

    // La valeur maximale du volume
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private float maxLevel = 100f;

    // Vaut vrai si le gestionnaire de son a été instancié et abonné à ses évenements.
    private bool audioInitialized = false;

    // L'élément sur lequel on a cliqué.
    private RegionInfo selectedRegion = null;

    // Vrai quand l'entrée audio est active (non muette).
    private bool inputEnabled = true;

    internal AudioInputVolumeControl(ClassIconObject iconObject) : base(iconObject)
    {
    }

    public static readonly EnumDragDropType DefaultDragType = (EnumDragDropType)196;

    public static readonly string DefaultDragText = "input_level_command";

    internal static DragDropData CreateDefaultDragItem()
    {
        DragDropData dragDropData = new DragDropData(DefaultDragType, DefaultDragText);
        return dragDropData;
    }

    public float GetLevel() => level;

    public void SetLevel(float value) => level = value;

    public float GetMinLevel() => minLevel;

    public void SetMinLevel(float value) => minLevel = value;

    public float GetMaxLevel() => maxLevel;

    public void SetMaxLevel(float value) => maxLevel = value;

    /// <summary>
    /// g and layout are dereferenced without checks, so both must be non-null despite their
    /// defaults.
    /// </summary>
    internal override void Render(Bitmap bitmap, GCHandle handle, RenderContext context, Graphics g = null, ClassTemplateLayout layout = null)
    {
        // Device state is read once on the first render and again each time the panel opens.
        if (!audioInitialized)
        {
            LoadDeviceState();
            audioInitialized = true;
        }

        // Clickable regions are rebuilt on every render, so hit areas always match what was last
        // drawn.
        regions.Clear();

        g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.None;
        g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;

        Color bodyColor = GraphicsHelper.GetColor(TemplateHandler.Instance.ActiveTemplate.GetColorSettings().DropdownBodyColor, -1);
        Color activeColor = GraphicsHelper.GetColor(TemplateHandler.Instance.ActiveTemplate.GetColorSettings().DropdownActiveItemColor, -1);

        Rectangle rectangle = iconobject.GetRectangle(layout.Width, layout.Height, TemplateHandler.Instance.RenderSize);

        // The button shows the awaited state while the microphone is live.
        this.ActiveButtonState = (inputEnabled ? EnumControlButtonActiveState.Active : EnumControlButtonActiveState.Inactive);
        if (collapsed)
        {
            GraphicsHelper.DrawRectangle(g, bodyColor, rectangle);
        }
        else
        {
            panelWidth = rectangle.Width;
            // The panel is anchored on the button's bottom edge and grows upward. With a 60x60
            // button: 230 + 60 + 50 + 24 + 60 = 424 high, the top at Y - 364, and the drawn panel
            // above the button 364 high.
            panelHeight = BodyHeight + rectangle.Height + 2 * Padding + 2 * ItemSpacing + rectangle.Width;
            panelX = rectangle.X;
            panelY = rectangle.Y - panelHeight + rectangle.Height;
            Rectangle panelRectangle = new Rectangle(panelX, panelY, panelWidth, panelHeight - rectangle.Height);
            GraphicsHelper.DrawRectangle(g, activeColor, panelRectangle);
            GraphicsHelper.DrawRectangle(g, bodyColor, rectangle);
            Rectangle gaugeRectangle = panelRectangle;
            // This leaves Width - Padding (35 for a 60-wide button) below the gauge for the mute
            // indicator.
            gaugeRectangle.Height -= rectangle.Width - Padding;
            Color gaugeColor;
            Color gaugeBackColor;
            if (!inputEnabled)
            {
                gaugeColor = GraphicsHelper.GetColor(System.Drawing.Color.Gray);
                gaugeBackColor = gaugeColor;
            }
            else
            {
                gaugeColor = GraphicsHelper.GetColor(iconobject.LabelColor, -1);
                gaugeBackColor = GraphicsHelper.Dimmed(gaugeColor);
            }
            float inputLevel = -1f;
            // The input level is clamped at 3276 and scaled to 0..1, so 1638 draws half the meter.
            inputLevel = Math.Min((short)3276, (short)GalmeTo.GlobalObjects._AudioInput.Meter.GetAverage()) / 3276f;
            // Fraction of the slider range: 60 in 0..100 gives 0.6. minLevel and maxLevel must
            // differ, or the fraction is not finite.
            float amount = (GetLevel() - GetMinLevel()) / (GetMaxLevel() - GetMinLevel());
            GaugeRenderer.DrawGauge(g, gaugeColor, gaugeBackColor, gaugeRectangle, Padding + ItemSpacing, ItemSpacing, amount, inputLevel);

            // Zone de réglage du volume d'entrée
            if (inputEnabled)
            {
                // While muted, no gauge region exists, so touches on the slider are ignored.
                regions.Add(new RegionInfo(gaugeRectangle, null, VolumeAction.SetInputLevel));
            }

            // Fermer le menu
            regions.Add(new RegionInfo(rectangle, null, VolumeAction.Collapse));

            // Bouton mute le son entrée
            Rectangle muteRectangle = new Rectangle(panelX, gaugeRectangle.Bottom - Padding, panelWidth, panelWidth);
            // The mute area starts Padding pixels above the gauge bottom. FindRegionAt returns the
            // first match, so the gauge, added earlier, takes any overlap.
            muteRectangle.Inflate(-6, 0);
            muteRectangle = IndicatorPainter.DrawIndicator(inputEnabled ? IndicatorState.Enabled : IndicatorState.Disabled, g, muteRectangle, true, true, false);
            regions.Add(new RegionInfo(muteRectangle, null, VolumeAction.EnableInputDevice));

            RefreshDisplay();
        }

        Image image = MeetingIconRenderer.GetIconImage(this, layout);
        if (image != null)
        {
            Rectangle src = rectangle;
            src.Inflate(-6, -6); // Rétrécir le rectangle de l'icône pour l'affichage.
            GraphicsHelper.DrawImage(g, image, src, 1f);
        }
    }

    internal override bool HitTest(int x, int y, int hscrollDelta, int vscrollDelta, Size size)
    {
        // When expanded, the hit area is the whole panel including the button. Edge pixels are
        // excluded.
        return (collapsed ? base.HitTest(x, y, hscrollDelta, vscrollDelta, size) : ((x > panelX) && (x < panelX + panelWidth) && (y > panelY) && (y < panelY + panelHeight)));
    }

    // Cette méthode retourne l'élément qui se situe sous le point du contrôle
    // de coordonnées locales X et Y.
    private RegionInfo FindRegionAt(int x, int y)
    {
        RegionInfo region = regions.FirstOrDefault((RegionInfo item) => item.GetBounds().Contains(x, y));
        return region;
    }

    /// <summary>
    /// When collapsed, any tap only opens the panel and rereads the device. When expanded, the tap
    /// goes to the region under it.
    /// </summary>
    internal override void SetLocation(int x, int y)
    {
        if (!collapsed)
        {
            RegionInfo region = FindRegionAt(x, y);
            if (region != null)
            {
                // Kept so SetCorners can keep driving the slider during a drag that leaves the
                // gauge.
                selectedRegion = region;

                Enum kind = region.kind;
                if (kind is VolumeAction action)
                {
                    switch (action)
                    {
                        case VolumeAction.SetInputLevel:
                            SetLevel(ComputeLevel(y, region));
                            ApplyLevel();
                            break;
                        // Expand sets collapsed to true, so tapping the button closes the panel.
                        case VolumeAction.Collapse:
                            Expand();
                            break;
                        case VolumeAction.EnableInputDevice:
                            ToggleInputDevice();
                            break;
                    }
                }
            }
        }
        else
        {
            collapsed = !collapsed;
            if (!collapsed)
            {
                LoadDeviceState();
            }
        }
        RefreshDisplay();
    }

    // Enregistre le gestionnaire du contrôle de son,
    // récupère les valeurs de sa source,
    // s'abonne à l'évenement de volume de sa source,
    // et lit son état de sourdine.
    private void LoadDeviceState()
    {
        // The device returned by FindInputDevice is disposed here after reading.
        MMDevice device = FindInputDevice();
        if (device != null)
        {
            device.AudioEndpointVolume.OnVolumeNotification -= new AudioEndpointVolumeNotificationDelegate(OnVolumeNotification);
            device.AudioEndpointVolume.OnVolumeNotification += new AudioEndpointVolumeNotificationDelegate(OnVolumeNotification);
            inputEnabled = !device.AudioEndpointVolume.Mute;
            // The device scalar 0..1 maps to 0..85, so 0.5 reads as 42.5.
            SetLevel(device.AudioEndpointVolume.MasterVolumeLevelScalar * 85f);
            // At full device volume, a preferred volume above 85 is restored, so the slider can
            // sit in the band the device cannot express.
            if (GetLevel() == 85f && GlobalObjects.topSettings.applicationSettings.audioInputs[0].CurrentPreferred.preferredVolume > 85)
            {
                SetLevel(GlobalObjects.topSettings.applicationSettings.audioInputs[0].CurrentPreferred.preferredVolume);
            }
            device.Dispose();
        }
    }

    private void ToggleInputDevice()
    {
        // The flag flips even when the configured device is not found.
        inputEnabled = !inputEnabled;
        MMDevice device = FindInputDevice();
        if (device != null)
        {
            device.AudioEndpointVolume.Mute = !inputEnabled;
            device.Dispose();
        }
    }

    // Cette méthode met à jour les volumes via les valeurs de la source.
    private void OnVolumeNotification(AudioVolumeNotificationData data)
    {
        float volume = data.MasterVolume * 85f;
        // Full-volume notifications are dropped so they do not pull a level above 85 back down to
        // 85.
        if (volume < 85f)
        {
            SetLevel(volume);
        }
    }

    /// <summary>
    /// Returns the active capture endpoint whose ID matches audioInputs[0], or null. The caller
    /// owns and disposes the result. audioInputs must hold at least one entry.
    /// </summary>
    private MMDevice FindInputDevice()
    {
        using (MMDeviceEnumerator deviceEnumerator = new MMDeviceEnumerator())
        {
            MMDeviceCollection devices = deviceEnumerator.EnumerateAudioEndPoints(DataFlow.Capture, DeviceState.Active);
            foreach (MMDevice device in devices)
            {
                if (device.ID == GlobalObjects.topSettings.applicationSettings.audioInputs[0].ID)
                {
                    return device;
                }
            }
        }
        return null;
    }

    internal override void SetSize(int x, int y)
    {
        RegionInfo region = FindRegionAt(x, y);
        if (region != null)
        {
            Enum kind = region.kind;
            if (kind is VolumeAction action && action == VolumeAction.SetInputLevel)
            {
                // Steps down by a fifth of the range (20 for 0..100), stopping at minLevel.
                SetLevel(GetLevel() - (GetMaxLevel() - GetMinLevel()) / 5f);
                SetLevel(Math.Max(GetMinLevel(), GetLevel()));
                ApplyLevel();
            }

            RefreshDisplay();
        }
    }

    internal override void Offset(int x, int y)
    {
        RegionInfo region = FindRegionAt(x, y);
        if (region != null)
        {
            Enum kind = region.kind;
            if (kind is VolumeAction action && action == VolumeAction.SetInputLevel)
            {
                // Steps up by a fifth of the range, stopping at maxLevel.
                SetLevel(GetLevel() + (GetMaxLevel() - GetMinLevel()) / 5f);
                SetLevel(Math.Min(GetMaxLevel(), GetLevel()));
                ApplyLevel();
            }

            RefreshDisplay();
        }
    }

    // Cette méthode met à jour la source du volume avec la nouvelle
    // valeur de volume du curseur du contrôle.
    private void ApplyLevel()
    {
        // The cached device is reopened only when missing or when the configured input changed.
        if (inputDevice == null || inputDevice.ID != GlobalObjects.topSettings.applicationSettings.audioInputs[0].ID)
        {
            inputDevice?.Dispose();
            inputDevice = null;
            inputDevice = FindInputDevice();
        }

        if (inputDevice != null)
        {
            // Levels above 85 saturate the device at 1.0. A level of 100 sets the scalar to 1 and
            // stores 100 as preferred.
            float scalar = GetLevel() / 85f;
            if (scalar > 1f)
            {
                scalar = 1f;
            }

            inputDevice.AudioEndpointVolume.MasterVolumeLevelScalar = scalar;
            GlobalObjects.topSettings.applicationSettings.audioInputs[0].CurrentPreferred.preferredVolume = (int)GetLevel();
        }
    }

    // Cette méthode met a jour le controle visuellement.
    private void RefreshDisplay()
    {
        TemplateHandler.Instance.UpdateScreen();
    }

    internal void Expand()
    {
        collapsed = true;
    }

    /// <summary>
    /// Drag updates use the region picked at touch-down.
    /// </summary>
    internal override void SetCorners(Point start, Point end)
    {
        if (selectedRegion != null)
        {
            Enum kind = selectedRegion.kind;
            if (kind is VolumeAction action && action == VolumeAction.SetInputLevel)
            {
                SetLevel(ComputeLevel(start.Y, selectedRegion));
                ApplyLevel();
                RefreshDisplay();
            }
        }
    }

    // Cette méthode retourne la position du curseur de déplacement de volume
    // en fonction de la position de la souris ou du doigt sur le touchscreen.
    private float ComputeLevel(int y, RegionInfo region)
    {
        Rectangle bounds = region.GetBounds();

        float top = 1f;
        int position = y;

        // The track excludes Padding + ItemSpacing at each end, and its top means maxLevel. For a
        // gauge at top 0 and 329 high, the track spans y = 37..292. y = 164.5 gives ratio 0.5, so
        // level 50. Positions outside the track clamp to the range ends.
        float offset = position - (bounds.Top + Padding + ItemSpacing);

        float ratio = top - offset / (bounds.Height - 2 * (Padding + ItemSpacing));

        ratio = Math.Min(1f, Math.Max(ratio, 0f));
        float value = GetMinLevel() + (GetMaxLevel() - GetMinLevel()) * ratio;

        return value;
    }
}
