/*
 * Draws a collapsible audio control and turns clicks and drags on it into microphone and speaker
 * volume, mute and translation-channel changes. Render rebuilds controlButtons on each draw.
 * SetLocation (click), SetCorners (drag), SetSize (step down) and Offset (step up) look up those
 * regions and change the volume fields. ApplyInputVolume and ApplyOutputVolume then push those
 * fields to the NAudio endpoints. Opening the panel subscribes to the stream's microphone volume
 * and the output player's state, and Dispose detaches both. The mic mute flag and volumeSubscribed
 * are static, so every instance shares them.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using EasyConfConnect;
using EasyConfConnectLibV2.Net.Models;
using EasyConfConnectLibV2.Net.Models.Api;
using GlobalSharedDataLib.GalmeTo.Models;
using GlobalSharedDataLib.GalmeTo.Models.Enums;
using NameSpaceSynopticEditor;
using NAudio.CoreAudioApi;
using VolumeAction = GalmeTo.ConnectVolumeControlClickType;

internal sealed class AudioInputControl : IconObjectBase
{
	internal AudioInputControl(NameSpaceSynopticEditor.ClassIconObject iconObject) : base(iconObject)
	{
		// The settings object is created here so later reads of HeightSliders and
		// ShowTranslationChannels through GetSettings need no null check.
		if (GetSettings() == null)
		{
			iconobject.ConnectAllAudioControlSettings = new NameSpaceSynopticEditor.ConnectAllAudioControlSettings();
		}
	}

	public static readonly EnumDragDropType DefaultDragDropType = (EnumDragDropType)197;

	public static readonly string DefaultIdentifier = StringTable.ctw(-1219229088);

	/// <summary>
	/// Shared by all instances: once true, SubscribeInputVolume stops copying the endpoint's mute
	/// state into micEnabled, so the device mute is read only on the first subscription.
	/// </summary>
	internal static bool volumeSubscribed = false;

	internal static DragDropData CreateDefaultItem()
	{
		return new DragDropData(AudioInputControl.DefaultDragDropType, AudioInputControl.DefaultIdentifier);
	}

	/// <summary>
	/// Popup bounds are written by Render while expanded and read by HitTest; they stay zero until
	/// the first expanded render.
	/// </summary>
	private int popupLeft;

	private int popupTop;

	private int popupWidth;

	private int popupHeight;

	private bool isCollapsed = true;

	/// <summary>
	/// Filled in drawing order; FindControlAt returns the first region containing the point, so
	/// earlier regions win where they overlap.
	/// </summary>
	private List<RegionInfo> controlButtons = new List<RegionInfo>();

	public readonly int SliderTopMargin = 15;

	public readonly int ChannelLabelHeight = 12;

	private readonly int minVolume = 0;

	private readonly int maxVolume = 100;

	/// <summary>
	/// Input volume runs 0–100, but the device scale treats 85 as full: 60 maps to scalar 60/85 ≈
	/// 0.706.
	/// </summary>
	private float inputVolume = 60f;

	private float outputVolume = 60f;

	private bool showInputSection = true;

	private bool showOutputSection = true;

	/// <summary>
	/// The region hit by the last click on the open panel; SetCorners keeps adjusting it during a
	/// drag even after the pointer leaves it.
	/// </summary>
	private RegionInfo activeControl = null;

	private static bool micEnabled = true;

	/// <summary>
	/// Owned by this control: replaced and disposed when the configured input ID changes, and
	/// released in Dispose.
	/// </summary>
	private MMDevice inputDevice = null;

	private AudioInputPreferences inputPreferences = null;

	internal bool isOutputEnabled = true;

	/// <summary>
	/// Detaches the handlers added when the panel opened, so the shared stream and player stop
	/// calling into this control, then releases the owned capture device.
	/// </summary>
	public override void Dispose()
	{
		if (FormEasyConfConnect.MainLiveAudioVideoStream != null)
		{
			FormEasyConfConnect.MainLiveAudioVideoStream.OnMicrophoneVolumeChange -= OnMicrophoneVolumeChanged;
		}
		if (GalmeTo.GlobalObjects._NORRIRAAudio != null)
		{
			GalmeTo.GlobalObjects._NORRIRAAudio.RemoveStateHandler(OnOutputStateChanged);
		}
		if (inputDevice != null)
		{
			inputDevice.AudioEndpointVolume.OnVolumeNotification -= OnInputVolumeNotification;
			inputDevice.Dispose();
			inputDevice = null;
		}
		base.Dispose();
	}

	private ConnectAllAudioControlSettings GetSettings()
	{
		return iconobject.ConnectAllAudioControlSettings;
	}

	private string[] GetTranslationChannels()
	{
		return GalmeTo.GlobalObjects.ChannelNames;
	}

	public float GetInputVolume()
	{
		return inputVolume;
	}

	public void SetInputVolume(float value)
	{
		inputVolume = value;
	}

	public float GetOutputVolume()
	{
		return outputVolume;
	}

	public void SetOutputVolume(float value)
	{
		outputVolume = value;
	}

	/// <summary>
	/// Counts non-empty names: ["EN", "", "DE"] gives 2, so the list shows; a single named channel
	/// hides it.
	/// </summary>
	private bool HasMultipleTranslationChannels()
	{
		bool result;
		if (GetSettings().ShowTranslationChannels)
		{
			result = (GetTranslationChannels().Count((string t) => t != string.Empty) > 1);
		}
		else
		{
			result = false;
		}
		return result;
	}

	/// <summary>
	/// The track runs from offset above the bottom to offset below the top. With rc.Top 100, height
	/// 130 and offset 15, it spans y 215 to 115 (length 100), and level 0.6 puts the knob at y 155.
	/// A negative peakLevel skips the thick peak bar.
	/// </summary>
	internal void DrawVolumeSlider(Graphics gr, Color color, Color colorSelected, Rectangle rc, int offset, int diameter, float level, float peakLevel)
	{
		int num = rc.Left + rc.Width / 2;
		int num2 = rc.Bottom - offset;
		int num3 = rc.Top + offset;
		int num4 = num2 - num3;
		GraphicsHelper.DrawLine(gr, color, num, num2, num, num3, 2);
		int num5 = (int)((float)num2 - (float)num4 * level);
		GraphicsHelper.DrawLine(gr, colorSelected, num, num2, num, num5, 2);
		Rectangle rc2 = new Rectangle(num - diameter, num5 - diameter, 2 * diameter, 2 * diameter);
		GraphicsHelper.FillEllipse(gr, colorSelected, rc2);
		if (peakLevel >= 0f)
		{
			int num6 = (int)((float)num2 - (float)num4 * peakLevel);
			GraphicsHelper.DrawLine(gr, colorSelected, num, num2, num, num6, 10);
		}
	}

	/// <summary>
	/// Collapsed, only the button shows. Expanded, a panel opens above the button, from its left
	/// edge: a button-wide column for the microphone and one for the speakers, each a volume slider
	/// over a mute indicator, then the translation channels when there are several. The clickable
	/// regions are rebuilt on every render, so clicks go to what was drawn last.
	/// </summary>
	internal override void Render(Bitmap bitmap, System.Runtime.InteropServices.GCHandle handle, RenderContext context, Graphics graphics, ClassTemplateLayout layout)
	{
		controlButtons.Clear();
		graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.None;
		graphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
		GenericColorSettings colorSettings = TemplateHandler.Instance.ActiveTemplate.GetColorSettings();
		Color bodyColor = GraphicsHelper.GetColor(colorSettings.DropdownBodyColor, -1);
		Color activeColor = GraphicsHelper.GetColor(colorSettings.DropdownActiveItemColor, -1);
		Rectangle rectangle = iconobject.GetRectangle(layout.Width, layout.Height, TemplateHandler.Instance.RenderSize);
		// The button's active state mirrors the static mic flag, so it changes with mutes made
		// through any instance.
		ActiveButtonState = (IsMicEnabled() ? GalmeTo.EnumControlButtonActiveState.Active : GalmeTo.EnumControlButtonActiveState.Inactive);
		GraphicsHelper.DrawRectangle(graphics, bodyColor, rectangle);
		if (!isCollapsed)
		{
			// A slider region is the track (HeightSliders) with SliderTopMargin above and below it,
			// the same measure SetLocation and VolumeFromPosition read a level from.
			int sliderHeight = GetSettings().HeightSliders + 2 * SliderTopMargin;
			int columnWidth = rectangle.Width;
			int columns = (showInputSection ? 1 : 0) + (showOutputSection ? 1 : 0);
			string[] channels = HasMultipleTranslationChannels() ? GetTranslationChannels() : new string[0];
			// The channel column is never narrower than the button.
			int channelsWidth = ((channels.Length > 0) ? Math.Max(GetSettings().translationChannelsWidth, columnWidth) : 0);
			int rowHeight = ChannelLabelHeight;
			using (Image labelImage = TextRenderer.RenderLabelImage("text size", this))
			{
				rowHeight = Math.Max(rowHeight, GraphicsHelper.GetImageHeight(labelImage));
			}
			int channelRows = channels.Count((string t) => !string.IsNullOrEmpty(t));
			popupWidth = columns * columnWidth + channelsWidth;
			// With HeightSliders 100 and margin 15, the slider region is 130; with a 40-wide
			// button the columns need 170. That covers up to 8 channel rows of 20, and more rows
			// make the panel taller.
			popupHeight = Math.Max(sliderHeight + columnWidth, channelRows * rowHeight);
			popupLeft = rectangle.Left;
			// The panel sits directly above the button, so its bottom edge meets the button's top.
			popupTop = rectangle.Top - popupHeight;
			GraphicsHelper.DrawRectangle(graphics, activeColor, new Rectangle(popupLeft, popupTop, popupWidth, popupHeight));
			int left = popupLeft;
			if (showInputSection)
			{
				RenderSection(graphics, left, sliderHeight, columnWidth, IsMicEnabled(), GetInputVolume(), IsMicEnabled() ? GetInputPeakLevel() : -1f, VolumeAction.SetInputLevel, VolumeAction.EnableInputDevice);
				left += columnWidth;
			}
			if (showOutputSection)
			{
				RenderSection(graphics, left, sliderHeight, columnWidth, isOutputEnabled, GetOutputVolume(), isOutputEnabled ? GetOutputPeakLevel() : -1f, VolumeAction.SetOutputLevel, VolumeAction.EnableOutputDevice);
				left += columnWidth;
			}
			// While open, a click on the button itself collapses the panel.
			controlButtons.Add(new RegionInfo(rectangle, null, VolumeAction.Collapse));
			int top = popupTop;
			for (int i = 0; i < channels.Length; i++)
			{
				// Empty names are unused slots; a row's tag is its index, the channel number.
				if (string.IsNullOrEmpty(channels[i]))
				{
					continue;
				}
				Rectangle row = new Rectangle(left, top, channelsWidth, rowHeight);
				// The current channel, stored as its index, gets a highlighted background.
				if (i == GlobalObjects.topSettings.applicationSettings.ChannelNumber)
				{
					GraphicsHelper.DrawRectangle(graphics, bodyColor, row);
				}
				TextRenderer.DrawMultilineText(graphics, channels[i], row.Left, row.Top, row.Width, 0, GraphicsHelper.GetColor(iconobject.LabelColor, -1), iconobject.LabelFontName, (int)iconobject.LabelFontSize, iconobject.LabelFontStyle, GalmeTo.EnumAllignment.left, 0);
				controlButtons.Add(new RegionInfo(row, i, VolumeAction.SetChannel));
				top += rowHeight;
			}
			// Redrawn again while open, so the peak bars follow the sound.
			Redraw();
		}
		Image image = MeetingIconRenderer.GetIconImage(this, layout);
		if (image != null)
		{
			Rectangle imageRectangle = rectangle;
			imageRectangle.Inflate(-6, -6);
			GraphicsHelper.DrawImage(graphics, image, imageRectangle, 1f);
		}
	}

	/// <summary>
	/// One column of the open panel: the slider at the panel top, a button-wide indicator under it.
	/// A muted device draws grey with no peak bar, and its slider takes no clicks.
	/// </summary>
	private void RenderSection(Graphics graphics, int left, int sliderHeight, int columnWidth, bool enabled, float volume, float peakLevel, VolumeAction levelAction, VolumeAction muteAction)
	{
		Rectangle slider = new Rectangle(left, popupTop, columnWidth, sliderHeight);
		Color color;
		Color colorSelected;
		if (!enabled)
		{
			color = GraphicsHelper.GetColor(Color.Gray);
			colorSelected = color;
		}
		else
		{
			color = GraphicsHelper.GetColor(iconobject.LabelColor, -1);
			colorSelected = GraphicsHelper.Dimmed(color);
		}
		// Normalizes the volume to 0–1 for the slider: 60 gives 0.6.
		float level = (volume - (float)minVolume) / (float)(maxVolume - minVolume);
		DrawVolumeSlider(graphics, color, colorSelected, slider, SliderTopMargin, SliderTopMargin / 2, level, peakLevel);
		if (enabled)
		{
			controlButtons.Add(new RegionInfo(slider, null, levelAction));
		}
		Rectangle indicator = new Rectangle(left, slider.Bottom, columnWidth, columnWidth);
		// The region registered is the rectangle DrawIndicator returns, inset 6 px on each side.
		indicator.Inflate(-6, 0);
		indicator = IndicatorPainter.DrawIndicator(enabled ? IndicatorState.Enabled : IndicatorState.Disabled, graphics, indicator, true, true, false);
		controlButtons.Add(new RegionInfo(indicator, null, muteAction));
	}

	private RegionInfo FindControlAt(int x, int y)
	{
		return controlButtons.FirstOrDefault((RegionInfo c) => c.GetBounds().Contains(x, y));
	}

	/// <summary>
	/// While collapsed, any click opens the panel and subscribes to volume and output state. While
	/// open, a click acts on the region under it, and points outside every region only trigger a
	/// redraw.
	/// </summary>
	internal override void SetLocation(int x, int y)
	{
		if (!isCollapsed)
		{
			RegionInfo controlBut = FindControlAt(x, y);
			if (controlBut != null)
			{
				activeControl = controlBut;
				if (controlBut.kind is VolumeAction)
				{
					switch ((VolumeAction)controlBut.kind)
					{
					case VolumeAction.SetInputLevel:
					{
						// The slider region's top, plus the margin, is full volume. With region
						// top 100, margin 15, HeightSliders 100 and a click at y 145, the result
						// is 1 − 30/100 = 0.7, giving 70. Clicks in the margins clamp to 0 or 100.
						float num = 1f - (float)(y - controlBut.GetBounds().Top - SliderTopMargin) / (float)GetSettings().HeightSliders;
						num = Math.Min(1f, Math.Max(num, 0f));
						float num2 = minVolume + (maxVolume - minVolume) * num;
						SetInputVolume(num2);
						ApplyInputVolume();
						break;
					}
					case VolumeAction.SetOutputLevel:
					{
						float num3 = 1f - (float)(y - controlBut.GetBounds().Top - SliderTopMargin) / (float)GetSettings().HeightSliders;
						num3 = Math.Min(1f, Math.Max(num3, 0f));
						float num4 = minVolume + (maxVolume - minVolume) * num3;
						SetOutputVolume(num4);
						ApplyOutputVolume();
						break;
					}
					case VolumeAction.Collapse:
						ResetSelection();
						break;
					case VolumeAction.EnableInputDevice:
						ToggleMicMute();
						break;
					case VolumeAction.EnableOutputDevice:
						ToggleOutputMute();
						break;
					case VolumeAction.SetChannel:
					{
						// The tag is the channel's index in ChannelNames, stored as a byte and
						// passed to the stream.
						object obj = controlBut.GetTag();
						if (obj is int)
						{
							int channel = (int)obj;
							GlobalObjects.topSettings.applicationSettings.ChannelNumber = (byte)channel;
							FormEasyConfConnect.MainLiveAudioVideoStream.ChangeAudioChannel(channel);
						}
						break;
					}
					}
				}
			}
		}
		else
		{
			activeControl = null;
			isCollapsed = !isCollapsed;
			if (!isCollapsed)
			{
				SubscribeInputVolume();
				SubscribeOutputState();
			}
		}
		Redraw();
	}

	private void OnMicrophoneVolumeChanged(int volume)
	{
		SetInputVolume(volume);
	}

	private void SubscribeOutputState()
	{
		if (GalmeTo.GlobalObjects._NORRIRAAudio != null)
		{
			GalmeTo.GlobalObjects._NORRIRAAudio.RemoveStateHandler(OnOutputStateChanged);
			GalmeTo.GlobalObjects._NORRIRAAudio.AddStateHandler(OnOutputStateChanged);
			OnOutputStateChanged(GalmeTo.GlobalObjects._NORRIRAAudio);
		}
	}

	private void SubscribeInputVolume()
	{
		// Removing before adding keeps one subscription when the panel is opened repeatedly.
		FormEasyConfConnect.MainLiveAudioVideoStream.OnMicrophoneVolumeChange -= OnMicrophoneVolumeChanged;
		FormEasyConfConnect.MainLiveAudioVideoStream.OnMicrophoneVolumeChange += OnMicrophoneVolumeChanged;
		// The cached device is reused only while its ID still matches the first configured audio
		// input.
		if (inputDevice == null || inputDevice.ID != GlobalObjects.topSettings.applicationSettings.audioInputs[0].ID)
		{
			if (inputDevice != null)
			{
				inputDevice.Dispose();
			}
			inputDevice = null;
			inputDevice = FindInputDevice();
		}
		if (inputDevice != null)
		{
			inputDevice.AudioEndpointVolume.OnVolumeNotification -= OnInputVolumeNotification;
			inputDevice.AudioEndpointVolume.OnVolumeNotification += OnInputVolumeNotification;
			if (!volumeSubscribed)
			{
				SetMicEnabled(!inputDevice.AudioEndpointVolume.Mute);
			}
			volumeSubscribed = true;
			// A device scalar of 1.0 reads back as 85.
			SetInputVolume(inputDevice.AudioEndpointVolume.MasterVolumeLevelScalar * 85f);
			// The device cannot store anything above 85. When it is at maximum, a saved preference
			// above 85 is shown instead: device 1.0 with preference 95 displays 95.
			if (GetInputVolume() == 85f && GlobalObjects.topSettings.applicationSettings.audioInputs[0].CurrentPreferred.preferredVolume > 85)
			{
				SetInputVolume(GlobalObjects.topSettings.applicationSettings.audioInputs[0].CurrentPreferred.preferredVolume);
			}
		}
	}

	private float GetInputPeakLevel()
	{
		float result;
		if (GlobalObjects.topSettings.applicationSettings.ChannelNumber == 0)
		{
			// Channel 0 reads one player's level and other channels read the second. Level is
			// scaled by 4/32767 and capped at 1, so 4096 gives 0.5 and 8192 or more gives 1.
			result = (float)Math.Min(4.0 * (double)GalmeTo.GlobalObjects._NORRIRAAudio.GetVolumeLevel() / 32767.0, 1.0);
		}
		else
		{
			result = (float)Math.Min(4.0 * (double)GalmeTo.GlobalObjects._NORRIRAAudioInt.GetVolumeLevel() / 32767.0, 1.0);
		}
		return result;
	}

	private float GetOutputPeakLevel()
	{
		// The meter average is capped at 3276 and scaled to 0–1: 1638 gives 0.5.
		return (float)Math.Min((short)3276, (short)GalmeTo.GlobalObjects._AudioInput.Meter.GetAverage()) / 3276f;
	}

	/// <summary>
	/// Static, so it flips the flag shared by all instances. Disabling changes only the flag;
	/// re-enabling also clears the endpoint mute through a freshly found device, which is disposed
	/// at once.
	/// </summary>
	internal static void ToggleMicMute()
	{
		bool wasEnabled = IsMicEnabled();
		SetMicEnabled(!IsMicEnabled());
		if (!wasEnabled)
		{
			MMDevice mmdevice = FindInputDevice();
			if (mmdevice != null)
			{
				mmdevice.AudioEndpointVolume.Mute = !IsMicEnabled();
				mmdevice.Dispose();
			}
		}
	}

	/// <summary>
	/// The device belongs to the output player, so it is not disposed here.
	/// </summary>
	private void ToggleOutputMute()
	{
		isOutputEnabled = !isOutputEnabled;
		MMDevice mmdevice = GetOutputDevice();
		if (mmdevice != null)
		{
			mmdevice.AudioEndpointVolume.Mute = !isOutputEnabled;
		}
	}

	/// <summary>
	/// Endpoint changes are forwarded on the 85 scale, and only while the current participant's
	/// microphone request is accepted. The inputVolume field is updated separately, by
	/// OnMicrophoneVolumeChanged.
	/// </summary>
	private void OnInputVolumeNotification(AudioVolumeNotificationData Data)
	{
		float num = Data.MasterVolume * 85f;
		Participant currentParticipant = FormEasyConfConnect.MainLiveAudioVideoStream.CurrentParticipant;
		bool microphoneAccepted;
		if (currentParticipant == null)
		{
			microphoneAccepted = false;
		}
		else
		{
			microphoneAccepted = (currentParticipant.MicrophoneStatus == RequestStatus.Accepted);
		}
		if (microphoneAccepted)
		{
			FormEasyConfConnect.MainLiveAudioVideoStream.UpdateMicVolume((int)num);
		}
	}

	/// <summary>
	/// The player's 0–1 volume becomes the 0–100 field; a muted player disables the output column.
	/// </summary>
	private void OnOutputStateChanged(AudioStreamPlayer player)
	{
		SetOutputVolume(player.MasterVolume * 100f);
		isOutputEnabled = !player.IsMuted;
	}

	/// <summary>
	/// Looks only at active capture endpoints and matches the first configured input's ID. It
	/// returns null when that device is absent or inactive, and the caller owns the result.
	/// </summary>
	private static MMDevice FindInputDevice()
	{
		MMDevice result;
		using (MMDeviceEnumerator mmdeviceEnumerator = new MMDeviceEnumerator())
		{
			using (IEnumerator<MMDevice> enumerator = mmdeviceEnumerator.EnumerateAudioEndPoints(DataFlow.Capture, DeviceState.Active).GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					MMDevice mmdevice = enumerator.Current;
					if (mmdevice.ID == GlobalObjects.topSettings.applicationSettings.audioInputs[0].ID)
					{
						MMDevice result2 = mmdevice;
						return result2;
					}
				}
			}
		}
		result = null;
		return result;
	}

	private MMDevice GetOutputDevice()
	{
		return GalmeTo.GlobalObjects._NORRIRAAudio.EndpointDevice;
	}

	private void ApplyInputVolume()
	{
		if (inputDevice == null || inputDevice.ID != GlobalObjects.topSettings.applicationSettings.audioInputs[0].ID)
		{
			if (inputDevice != null)
			{
				inputDevice.Dispose();
			}
			inputDevice = null;
			inputDevice = FindInputDevice();
		}
		if (inputDevice != null)
		{
			// 60 gives 0.706. Volumes above 85 clamp the device to full, but the preference below
			// keeps the full value so SubscribeInputVolume can show it again.
			float num = GetInputVolume() / 85f;
			if (num > 1f)
			{
				num = 1f;
			}
			inputDevice.AudioEndpointVolume.MasterVolumeLevelScalar = num;
			GlobalObjects.topSettings.applicationSettings.audioInputs[0].CurrentPreferred.preferredVolume = (int)GetInputVolume();
			Participant currentParticipant = FormEasyConfConnect.MainLiveAudioVideoStream.CurrentParticipant;
			bool microphoneAccepted;
			if (currentParticipant == null)
			{
				microphoneAccepted = false;
			}
			else
			{
				microphoneAccepted = (currentParticipant.MicrophoneStatus == RequestStatus.Accepted);
			}
			if (microphoneAccepted)
			{
				FormEasyConfConnect.MainLiveAudioVideoStream.UpdateMicVolume((int)GetInputVolume());
			}
		}
	}

	private void ApplyOutputVolume()
	{
		MMDevice mmdevice = GetOutputDevice();
		if (mmdevice != null)
		{
			try
			{
				// Maps 0–100 to the endpoint's 0–1; an endpoint failure is logged instead of
				// propagating.
				mmdevice.AudioEndpointVolume.MasterVolumeLevelScalar = GetOutputVolume() / 100f;
			}
			catch (Exception ex)
			{
				GalmeTo.GlobalObjects.utils.LogInstanceMessage(string.Format(StringTable.ctw(-1219229056), ex.Message, ex.InnerException, ex.StackTrace));
			}
		}
	}

	internal static bool IsMicEnabled()
	{
		return micEnabled;
	}

	internal static void SetMicEnabled(bool value)
	{
		micEnabled = value;
	}

	/// <summary>
	/// Used as a step down: a fifth of the range, (100 − 0) / 5 = 20, floored at minVolume. Redraws
	/// only when a region was hit.
	/// </summary>
	internal override void SetSize(int x, int y)
	{
		RegionInfo control = FindControlAt(x, y);
		if (control != null)
		{
			Enum @enum = control.kind;
			if (@enum is VolumeAction)
			{
				switch ((VolumeAction)@enum)
				{
				case VolumeAction.SetInputLevel:
					SetInputVolume(GetInputVolume() - (float)((this.maxVolume - this.minVolume) / 5));
					SetInputVolume(Math.Max(minVolume, GetInputVolume()));
					ApplyInputVolume();
					break;
				case VolumeAction.SetOutputLevel:
					SetOutputVolume(GetOutputVolume() - (float)((this.maxVolume - this.minVolume) / 5));
					SetOutputVolume(Math.Max(minVolume, GetOutputVolume()));
					ApplyOutputVolume();
					break;
				}
			}
			Redraw();
		}
	}

	/// <summary>
	/// The step-up counterpart of SetSize: plus 20, capped at maxVolume.
	/// </summary>
	internal override void Offset(int x, int y)
	{
		RegionInfo control = FindControlAt(x, y);
		if (control != null)
		{
			Enum @enum = control.kind;
			if (@enum is VolumeAction)
			{
				switch ((VolumeAction)@enum)
				{
				case VolumeAction.SetInputLevel:
					SetInputVolume(GetInputVolume() + (float)((this.maxVolume - this.minVolume) / 5));
					SetInputVolume(Math.Min((float)this.maxVolume, GetInputVolume()));
					ApplyInputVolume();
					break;
				case VolumeAction.SetOutputLevel:
					SetOutputVolume(GetOutputVolume() + (float)((this.maxVolume - this.minVolume) / 5));
					SetOutputVolume(Math.Min((float)this.maxVolume, GetOutputVolume()));
					ApplyOutputVolume();
					break;
				}
			}
			Redraw();
		}
	}

	private void Redraw()
	{
		TemplateHandler.Instance.UpdateScreen();
	}

	/// <summary>
	/// Collapses without unsubscribing; handlers stay attached until the next open replaces them or
	/// Dispose removes them.
	/// </summary>
	internal void ResetSelection()
	{
		activeControl = null;
		isCollapsed = true;
	}

	/// <summary>
	/// Drags act on the region chosen by the initial click, not the one under the pointer now.
	/// </summary>
	internal override void SetCorners(Point pos, Point dragPoint)
	{
		if (activeControl != null)
		{
			Enum @enum = activeControl.kind;
			if (@enum is VolumeAction)
			{
				switch ((VolumeAction)@enum)
				{
				case VolumeAction.SetInputLevel:
					SetInputVolume(VolumeFromPosition(pos.Y, activeControl));
					ApplyInputVolume();
					break;
				case VolumeAction.SetOutputLevel:
					SetOutputVolume(VolumeFromPosition(pos.Y, activeControl));
					ApplyOutputVolume();
					break;
				}
			}
			Redraw();
		}
	}

	/// <summary>
	/// Uses the same clamped mapping as a click in SetLocation, so dragging and clicking agree on a
	/// level.
	/// </summary>
	private float VolumeFromPosition(int y, RegionInfo control)
	{
		return Math.Min(1f, Math.Max(1f - (float)(y - control.GetBounds().Top - SliderTopMargin) / (float)GetSettings().HeightSliders, 0f)) * (float)(maxVolume - minVolume) + (float)minVolume;
	}

	/// <summary>
	/// While open, the panel's whole rectangle (edges excluded) captures the pointer, in addition
	/// to the button.
	/// </summary>
	internal override bool HitTest(int x, int y, int origX, int origY, Size controlSize)
	{
		return isCollapsed ? base.HitTest(x, y, origX, origY, controlSize) : ((x > popupLeft && x < popupLeft + popupWidth && y > popupTop && y < popupTop + popupHeight) || base.HitTest(x, y, origX, origY, controlSize));
	}
}
