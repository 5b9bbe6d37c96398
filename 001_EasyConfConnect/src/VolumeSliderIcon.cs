/*
 * Draws a control icon that expands into a vertical volume panel above itself and keeps that panel
 * in step with a global audio endpoint through NAudio. Render rebuilds the clickable regions on
 * every draw. SetLocation uses those regions to collapse, mute or set the level. SetCorners drags
 * the level within the region picked by the last SetLocation, and SetSize and Offset step it down
 * or up. Volume runs between the minimum and maximum, 0 to 100 by default, and is written to the
 * device as a 0 to 1 scalar.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using GlobalSharedDataLib;
using GlobalSharedDataLib.GalmeTo.Models.Enums;
using NAudio.CoreAudioApi;
using NameSpaceSynopticEditor;
using EasyConfConnect;
using VolumeAction = GalmeTo.ConnectVolumeControlClickType;

internal sealed class VolumeSliderIcon : IconObjectBase {
    public readonly static EnumDragDropType DragDropKind = (EnumDragDropType)0xC3;
    public readonly static string DragDropTypeName = "EasyConfConnect.Classes.IconObjectA2";

    /// <summary>
    /// Layout sizes in pixels: SliderTrackLength sets the panel height, and SliderInset plus
    /// SliderPadding, 37 together, are the margins VolumeFromY removes at each end of the gauge.
    /// </summary>
    public readonly int SliderLeftInset = 20;
    public readonly int SliderTrackLength = 230;
    public readonly int SliderInset = 25;
    public readonly int SliderPadding = 12;

    private int panelX;
    private int panelY;
    private int panelWidth;
    private int panelHeight;

    /// <summary>
    /// Starts collapsed; while collapsed only the icon is drawn and hit-tested.
    /// </summary>
    private bool collapsed = true;

    /// <summary>
    /// Clickable areas from the last Render, searched in the order added; a collapsed draw leaves
    /// it empty, so region lookups then find nothing.
    /// </summary>
    private List<RegionInfo> regions = new List<RegionInfo>();

    internal static DragDropData CreateDragDropInfo() {
        var res = new DragDropData(DragDropKind, DragDropTypeName);
        return res;
    }

    private float volume = 60;

    public float GetVolume() {
        return volume;
    }
    public void SetVolume(float value) {
        volume = value;
    }

    private float minVolume = 0;

    public float GetMinVolume() {
        return minVolume;
    }

    public void SetMinVolume(float value) {
        minVolume = value;
    }

    private float maxVolume = 100;

    public float GetMaxVolume() {
        return maxVolume;
    }

    public void SetMaxVolume(float value) {
        maxVolume = value;
    }


    internal VolumeSliderIcon(ClassIconObject iconObject) 
        : base(iconObject) { }


    private bool initialized = false;
    private RegionInfo activeRegion = null;
    private bool outputEnabled = true;

    internal override void Render(Bitmap bitmap, GCHandle handle, RenderContext context, Graphics graphics, ClassTemplateLayout layout) {
        {
            // The first draw reads the device's mute state and level and subscribes to its volume
            // notifications.
            if (!initialized) {
                AttachDevice();
                initialized = true;
            }

            regions.Clear();

            graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.None;
            graphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;

            var bodyColor = GraphicsHelper.GetColor(TemplateHandler.Instance.ActiveTemplate.GetColorSettings().DropdownBodyColor, -1);
            var activeColor = GraphicsHelper.GetColor(TemplateHandler.Instance.ActiveTemplate.GetColorSettings().DropdownActiveItemColor, -1);

            Rectangle rectangle = iconobject.GetRectangle(layout.Width, layout.Height, TemplateHandler.Instance.RenderSize);

            // Shown active only when output is on and the level, rounded to two decimals, is not
            // zero.
            ActiveButtonState = outputEnabled && Math.Round(GetVolume(), 2) != 0 ? GalmeTo.EnumControlButtonActiveState.Active : GalmeTo.EnumControlButtonActiveState.Inactive;

            if (collapsed) {
                GraphicsHelper.DrawRectangle(graphics, bodyColor, rectangle);
            }
            else {

                panelWidth = rectangle.Width;
                // The panel spans the track, the icon, both margins twice and a square button as
                // wide as the icon; for a 50x50 icon, 230 + 50 + 50 + 24 + 50 = 404 pixels.
                panelHeight = SliderTrackLength + rectangle.Height + (2 * SliderInset) + (2 * SliderPadding) + rectangle.Width;

                panelX = rectangle.X;
                // Places the panel so its bottom lines up with the icon's bottom; in the 50x50
                // example it starts 354 pixels above the icon's top.
                panelY = rectangle.Y - panelHeight + rectangle.Height;

                var bg = new Rectangle(panelX, panelY, panelWidth, panelHeight - rectangle.Height);
                GraphicsHelper.DrawRectangle(graphics, activeColor, bg);
                GraphicsHelper.DrawRectangle(graphics, bodyColor, rectangle);


                var gaugeBounds = bg;
                // Removes the button square and adds back one inset: 354 - 50 + 25 gives a
                // 329-pixel gauge in the example.
                gaugeBounds.Height = gaugeBounds.Height - rectangle.Width + SliderInset;

                Color text_color;
                Color fill_color;
                if (!outputEnabled) {
                    text_color = GraphicsHelper.GetColor(Color.Gray);
                    fill_color = text_color;
                }
                else {
                    text_color = GraphicsHelper.GetColor(iconobject.LabelColor, -1);
                    fill_color = GraphicsHelper.Dimmed(text_color);
                }

                // -1 is passed to the gauge when no device is available, otherwise the device's
                // current master peak.
                float peak = -1;
                var device = GetDevice();
                if (device != null) {
                    peak = device.AudioMeterInformation.MasterPeakValue;
                }
                else {
                    peak = -1;
                }


                // Fraction of the range: 60 on 0 to 100 gives 0.6.
                float level = (this.GetVolume() - this.GetMinVolume()) / (this.GetMaxVolume() - this.GetMinVolume());

                GaugeRenderer.DrawGauge(graphics, text_color, fill_color, gaugeBounds, (SliderInset + SliderPadding), SliderPadding, level, peak);

                if (outputEnabled) {
                    // The gauge is clickable only while output is on, so a muted slider cannot be
                    // set.
                    regions.Add(new RegionInfo(gaugeBounds, null, VolumeAction.SetOutputLevel));
                }

                regions.Add(new RegionInfo(rectangle, null, VolumeAction.Collapse));

                // The button square starts one inset above the gauge bottom and is narrowed 6
                // pixels per side; the bounds DrawIndicator returns become its click region.
                var buttonBounds = new Rectangle(panelX, gaugeBounds.Bottom - SliderInset, panelWidth, panelWidth);
                buttonBounds.Inflate(-6, 0);
                buttonBounds = IndicatorPainter.DrawIndicator((outputEnabled ? IndicatorState.Inactive : IndicatorState.Active), graphics, buttonBounds, true, true, false);
                regions.Add(new RegionInfo(buttonBounds, null, VolumeAction.EnableOutputDevice));


                // Requests another screen update on every expanded draw, so the peak level keeps
                // being refreshed while the panel is open.
                RequestRedraw();
            }

            var image = MeetingIconRenderer.GetIconImage(this, layout);
            if (image != null) {
                var imageBounds = rectangle;
                imageBounds.Inflate(-6, -6);
                GraphicsHelper.DrawImage(graphics, image, imageBounds, 1f);
            }
        }
    }

    internal override bool HitTest(int x, int y, int width, int height, Size size) {
        // Expanded, any point strictly inside the panel counts, including the icon at its bottom;
        // collapsed, the base test decides.
        var hit = collapsed ? base.HitTest(x, y, width, height, size) : x > panelX && x < panelX + panelWidth && y > panelY && y < panelY + panelHeight;

        return hit;
    }

    private RegionInfo FindRegion(int x, int y) {
        // Returns the first region containing the point, so where regions overlap the gauge wins
        // over the icon and the button.
        var res = regions.FirstOrDefault(region => region.GetBounds().Contains(x, y));
        return res;
    }


    /// <summary>
    /// Collapsed, a press expands the panel and rereads the device. Expanded, it acts on the region
    /// under the point and remembers it for SetCorners. A press outside every region changes
    /// nothing but still redraws.
    /// </summary>
    internal override void SetLocation(int x, int y) {
        if (!collapsed) {
            var su = FindRegion(x, y);
            if (su != null) {
                activeRegion = su;

                switch (su.kind) {
                    case VolumeAction.Collapse: {
                        CollapseSlider();
                        break;
                    }
                    case VolumeAction.EnableOutputDevice: {
                        ToggleOutput();
                        break;
                    }
                    case VolumeAction.SetOutputLevel: {
                        SetVolume(VolumeFromY(y, su));
                        ApplyVolume();
                        break;
                    }
                }
            }
        }
        else {
            collapsed = !collapsed;
            if (!collapsed) {
                AttachDevice();
            }
        }
        RequestRedraw();
    }

    private void AttachDevice() {
        var device = GetDevice();
        if (device != null) {
            // Removing before adding keeps a single subscription even though this runs on each
            // expand.
            device.AudioEndpointVolume.OnVolumeNotification -= new AudioEndpointVolumeNotificationDelegate(OnVolumeNotification);
            device.AudioEndpointVolume.OnVolumeNotification += new AudioEndpointVolumeNotificationDelegate(OnVolumeNotification);

            outputEnabled = !device.AudioEndpointVolume.Mute;
            // The device scalar runs 0 to 1, so 0.45 becomes 45.
            SetVolume(device.AudioEndpointVolume.MasterVolumeLevelScalar * 100f);
        }
    }

    /// <summary>
    /// Flips the local flag first, then mutes the device to match; with no device only the flag and
    /// the drawing change.
    /// </summary>
    private void ToggleOutput() {
        outputEnabled = !outputEnabled;

        var device = GetDevice();
        if (device != null) {
            device.AudioEndpointVolume.Mute = !outputEnabled;
        }
    }

    /// <summary>
    /// Keeps the slider in step when the level is changed elsewhere; only the level is copied,
    /// while outputEnabled is refreshed from the mute state by AttachDevice.
    /// </summary>
    private void OnVolumeNotification(AudioVolumeNotificationData data) {
        SetVolume(data.MasterVolume * 100);
    }

    /// <summary>
    /// May return null, so every caller checks before use.
    /// </summary>
    private MMDevice GetDevice() {
        var res = GalmeTo.GlobalObjects._NORRIRAAudio.EndpointDevice;
        return res;
    }


    internal override void SetSize(int x, int y) {
        var su = FindRegion(x, y);
        if (su != null) {
            switch (su.kind) {
                case VolumeAction.SetOutputLevel: {
                    // Steps down one fifth of the range and clamps at the minimum: 60 becomes 40,
                    // and 10 becomes 0.
                    SetVolume(GetVolume() - ((GetMaxVolume() - GetMinVolume()) / 5));
                    SetVolume(Math.Max(GetMinVolume(), this.GetVolume()));
                    ApplyVolume();
                    break;
                }
            }
            RequestRedraw();
        }
    }

    internal override void Offset(int x, int y) {
        var su = FindRegion(x, y);
        if (su != null) {
            switch (su.kind) {
                case VolumeAction.SetOutputLevel: {
                    // Steps up one fifth of the range and clamps at the maximum: 90 becomes 100.
                    SetVolume(GetVolume() + ((GetMaxVolume() - GetMinVolume()) / 5));
                    SetVolume(Math.Min(GetMaxVolume(), this.GetVolume()));
                    ApplyVolume();
                    break;
                }
            }
            RequestRedraw();
        }
    }

    private void ApplyVolume() {
        var device = GetDevice();
        if (device != null) {
            device.AudioEndpointVolume.MasterVolumeLevelScalar = GetVolume() / 100f;
        }
    }

    private void RequestRedraw() {
        TemplateHandler.Instance.UpdateScreen();
    }

    internal void CollapseSlider() {
        collapsed = true;
    }

    /// <summary>
    /// Only the region chosen by the last SetLocation matters, so a drag that leaves the gauge
    /// still sets the level, clamped by VolumeFromY.
    /// </summary>
    internal override void SetCorners(Point point, Point previous) {
        if (activeRegion != null) {
            switch (activeRegion.kind) {
                case VolumeAction.SetOutputLevel: {
                    SetVolume(VolumeFromY(point.Y, activeRegion));
                    ApplyVolume();
                    RequestRedraw();
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Maps a y position to a level, with the top of the track as the maximum. A 329-pixel gauge
    /// has a 329 - 74 = 255 pixel track. A point 88 pixels below the gauge top is 51 into the
    /// track, so 1 - 51/255 = 0.8, which is 80 on 0 to 100. Points past either end clamp to the
    /// minimum or maximum.
    /// </summary>
    private float VolumeFromY(int position, RegionInfo region) {
        var full = 1f;
        var y = position;

        var bounds = region.GetBounds();

        float offset = y - (bounds.Top + SliderInset + SliderPadding);

        var trackBounds = region.GetBounds();

        var oldPct = full - (offset / (trackBounds.Height - 2 * (SliderInset + SliderPadding)));

        oldPct = Math.Min(1, Math.Max(oldPct, 0));
        var oldVal = this.GetMinVolume() + ((this.GetMaxVolume() - this.GetMinVolume()) * oldPct);

        return oldVal;
    }
}
