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
		// Later code reads HeightSliders and ShowTranslationChannels from these settings, so they
		// must exist.
		if (GetSettings() == null)
		{
			iconobject.ConnectAllAudioControlSettings = new NameSpaceSynopticEditor.ConnectAllAudioControlSettings();
		}
	}

	public static readonly EnumDragDropType DefaultDragDropType = (EnumDragDropType)197;

	public static readonly string DefaultIdentifier = StringTable.ctw(-1219229088);

	/// <summary>
	/// This is static, so it is shared by every instance of the control.
	/// </summary>
	internal static bool volumeSubscribed = false;

	internal static DragDropData CreateDefaultItem()
	{
		return new DragDropData(AudioInputControl.DefaultDragDropType, AudioInputControl.DefaultIdentifier);
	}

	private int popupLeft;

	private int popupTop;

	private int popupWidth;

	private int popupHeight;

	private bool isCollapsed = true;

	private List<RegionInfo> controlButtons = new List<RegionInfo>();

	public readonly int SliderTopMargin = 15;

	public readonly int ChannelLabelHeight = 12;

	private readonly int minVolume = 0;

	private readonly int maxVolume = 100;

	private float inputVolume = 60f;

	private float outputVolume = 60f;

	private bool showInputSection = true;

	private bool showOutputSection = true;

	private RegionInfo activeControl = null;

	/// <summary>
	/// This is static, so every instance shows and toggles the same microphone state.
	/// </summary>
	private static bool micEnabled = true;

	private MMDevice inputDevice = null;

	private AudioInputPreferences inputPreferences = null;

	internal bool isOutputEnabled = true;

	public override void Dispose()
	{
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

	private bool HasMultipleTranslationChannels()
	{
		bool result;
		if (GetSettings().ShowTranslationChannels)
		{
			// Empty names are unused slots, so at least two non-empty channels are needed before a
			// picker is offered.
			result = (GetTranslationChannels().Count((string t) => t != string.Empty) > 1);
		}
		else
		{
			result = false;
		}
		return result;
	}

	internal void DrawVolumeSlider(Graphics gr, Color color, Color colorSelected, Rectangle rc, int offset, int diameter, float level, float peakLevel)
	{
		int num = rc.Left + rc.Width / 2;
		int num2 = rc.Bottom - offset;
		int num3 = rc.Top + offset;
		int num4 = num2 - num3;
		GraphicsHelper.qq(gr, color, num, num2, num, num3, 2);
		// Level 0..1 is measured up from the bottom because screen y grows downward. For example,
		// bottom 200, top 100 and level 0.3 give y 170.
		int num5 = (int)((float)num2 - (float)num4 * level);
		GraphicsHelper.qq(gr, colorSelected, num, num2, num, num5, 2);
		Rectangle rc2 = new Rectangle(num - diameter, num5 - diameter, 2 * diameter, 2 * diameter);
		GraphicsHelper.qr(gr, colorSelected, rc2);
		// A negative peakLevel means no peak bar is drawn.
		if (peakLevel >= 0f)
		{
			int num6 = (int)((float)num2 - (float)num4 * peakLevel);
			GraphicsHelper.qq(gr, colorSelected, num, num2, num, num6, 10);
		}
	}

	private RegionInfo FindControlAt(int x, int y)
	{
		return controlButtons.FirstOrDefault((RegionInfo c) => c.GetBounds().Contains(x, y));
	}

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
						// The slider starts SliderTopMargin pixels below the region top. With
						// HeightSliders 100, a click 65 px below the top gives 1 - 50/100 = 0.5,
						// which is volume 50. The fraction is clamped to 0..1.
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
						object obj = controlBut.GetTag();
						// Only a boxed int tag selects a channel; any other tag is ignored.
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
			// Subscriptions are refreshed only when the panel opens, not when it closes.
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
			// Removing the handler before adding it keeps repeated expands from stacking handlers.
			// The direct call then syncs the current state at once.
			GalmeTo.GlobalObjects._NORRIRAAudio.RemoveStateHandler(OnOutputStateChanged);
			GalmeTo.GlobalObjects._NORRIRAAudio.AddStateHandler(OnOutputStateChanged);
			OnOutputStateChanged(GalmeTo.GlobalObjects._NORRIRAAudio);
		}
	}

	private void SubscribeInputVolume()
	{
		// Remove-then-add keeps exactly one handler attached across repeated expands.
		FormEasyConfConnect.MainLiveAudioVideoStream.OnMicrophoneVolumeChange -= OnMicrophoneVolumeChanged;
		FormEasyConfConnect.MainLiveAudioVideoStream.OnMicrophoneVolumeChange += OnMicrophoneVolumeChanged;
		// The cached device is swapped whenever the first configured input changes. audioInputs
		// must hold at least one entry.
		if (inputDevice == null || inputDevice.ID != GlobalObjects.topSettings.applicationSettings.audioInputs[0].ID)
		{
			bool flag = inputDevice != null;
			if (flag)
			{
				inputDevice.Dispose();
			}
			inputDevice = null;
			inputDevice = FindInputDevice();
		}
		bool flag2 = inputDevice != null;
		if (flag2)
		{
			inputDevice.AudioEndpointVolume.OnVolumeNotification -= OnInputVolumeNotification;
			inputDevice.AudioEndpointVolume.OnVolumeNotification += OnInputVolumeNotification;
			// The shared flag means the mute state is read from the device only on the first
			// subscription by any instance. After that, the application flag takes precedence.
			bool flag3 = !volumeSubscribed;
			if (flag3)
			{
				SetMicEnabled(!inputDevice.AudioEndpointVolume.Mute);
			}
			volumeSubscribed = true;
			// The slider uses a scale where the device maximum (scalar 1.0) is 85. For example, a
			// scalar of 0.5 reads as 42.5.
			SetInputVolume(inputDevice.AudioEndpointVolume.MasterVolumeLevelScalar * 85f);
			// A device at full scale cannot hold a saved preference above 85, so that saved value
			// is restored to the slider instead.
			bool flag4 = GetInputVolume() == 85f && GlobalObjects.topSettings.applicationSettings.audioInputs[0].CurrentPreferred.preferredVolume > 85;
			if (flag4)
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
			// The level is scaled against short.MaxValue and boosted four times, then capped. For
			// example, 4096 gives 0.5 and anything from 8192 up gives 1.0.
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
		// Readings are capped at 3276 and then normalised, so 1638 gives 0.5.
		return (float)Math.Min((short)3276, (short)GalmeTo.GlobalObjects._AudioInput.Meter.GetAverage()) / 3276f;
	}

	internal static void ToggleMicMute()
	{
		bool flag = IsMicEnabled();
		SetMicEnabled(!IsMicEnabled());
		// The device endpoint is written only when turning the microphone back on. Muting changes
		// the application flag alone.
		if (!flag)
		{
			MMDevice mmdevice = FindInputDevice();
			if (mmdevice != null)
			{
				mmdevice.AudioEndpointVolume.Mute = !IsMicEnabled();
				// FindInputDevice returns a new device object that is not kept anywhere, so it is
				// released here.
				mmdevice.Dispose();
			}
		}
	}

	private void ToggleOutputMute()
	{
		isOutputEnabled = !isOutputEnabled;
		MMDevice mmdevice = GetOutputDevice();
		if (mmdevice != null)
		{
			mmdevice.AudioEndpointVolume.Mute = !isOutputEnabled;
		}
	}

	private void OnInputVolumeNotification(AudioVolumeNotificationData Data)
	{
		// Endpoint changes are forwarded on the same 85 scale, but only while the participant's
		// microphone request is accepted.
		float num = Data.MasterVolume * 85f;
		Participant currentParticipant = FormEasyConfConnect.MainLiveAudioVideoStream.CurrentParticipant;
		bool flag;
		if (currentParticipant == null)
		{
			flag = false;
		}
		else
		{
			flag = (currentParticipant.MicrophoneStatus == RequestStatus.Accepted);
		}
		bool flag2 = flag;
		if (flag2)
		{
			FormEasyConfConnect.MainLiveAudioVideoStream.UpdateMicVolume((int)num);
		}
	}

	private void OnOutputStateChanged(AudioStreamPlayer player)
	{
		// The player volume runs 0..1, and the slider runs 0..100.
		SetOutputVolume(player.MasterVolume * 100f);
		isOutputEnabled = !player.IsMuted;
	}

	private static MMDevice FindInputDevice()
	{
		MMDevice result;
		using (MMDeviceEnumerator mmdeviceEnumerator = new MMDeviceEnumerator())
		{
			using (IEnumerator<MMDevice> enumerator = mmdeviceEnumerator.EnumerateAudioEndPoints(DataFlow.Capture, DeviceState.Active).GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					// This returns the first active capture device whose ID matches, or null if
					// that device is absent or inactive.
					MMDevice mmdevice = enumerator.Current;
					bool flag = mmdevice.ID == GlobalObjects.topSettings.applicationSettings.audioInputs[0].ID;
					if (flag)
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
		bool flag = inputDevice == null || inputDevice.ID != GlobalObjects.topSettings.applicationSettings.audioInputs[0].ID;
		if (flag)
		{
			bool flag2 = inputDevice != null;
			if (flag2)
			{
				inputDevice.Dispose();
			}
			inputDevice = null;
			inputDevice = FindInputDevice();
		}
		bool flag3 = inputDevice != null;
		if (flag3)
		{
			// This reverses the 85 scale: 60 becomes about 0.706. Anything above 85 pins the
			// device at 1.0, while the unclamped value is still saved as the preference.
			float num = GetInputVolume() / 85f;
			bool flag4 = num > 1f;
			if (flag4)
			{
				num = 1f;
			}
			inputDevice.AudioEndpointVolume.MasterVolumeLevelScalar = num;
			GlobalObjects.topSettings.applicationSettings.audioInputs[0].CurrentPreferred.preferredVolume = (int)GetInputVolume();
			Participant currentParticipant = FormEasyConfConnect.MainLiveAudioVideoStream.CurrentParticipant;
			bool flag5;
			if (currentParticipant == null)
			{
				flag5 = false;
			}
			else
			{
				flag5 = (currentParticipant.MicrophoneStatus == RequestStatus.Accepted);
			}
			bool flag6 = flag5;
			if (flag6)
			{
				FormEasyConfConnect.MainLiveAudioVideoStream.UpdateMicVolume((int)GetInputVolume());
			}
		}
	}

	private void ApplyOutputVolume()
	{
		MMDevice mmdevice = GetOutputDevice();
		bool flag = mmdevice != null;
		if (flag)
		{
			try
			{
				// Output uses a plain 0..100 to 0..1 mapping. Endpoint failures are logged rather
				// than propagated.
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

	internal override void SetSize(int x, int y)
	{
		RegionInfo control = FindControlAt(x, y);
		if (control != null)
		{
			Enum @enum = control.kind;
			bool flag = @enum is VolumeAction;
			if (flag)
			{
				switch ((VolumeAction)@enum)
				{
				case VolumeAction.SetInputLevel:
					// Each step is a fifth of the range, so with 0..100 it is 20, floored at
					// minVolume.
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

	internal override void Offset(int x, int y)
	{
		RegionInfo control = FindControlAt(x, y);
		if (control != null)
		{
			Enum @enum = control.kind;
			bool flag = @enum is VolumeAction;
			if (flag)
			{
				switch ((VolumeAction)@enum)
				{
				case VolumeAction.SetInputLevel:
					// Each step goes up by 20 and is capped at maxVolume.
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

	internal void ResetSelection()
	{
		activeControl = null;
		isCollapsed = true;
	}

	internal override void SetCorners(Point pos, Point dragPoint)
	{
		bool flag = activeControl != null;
		if (flag)
		{
			Enum @enum = activeControl.kind;
			bool flag2 = @enum is VolumeAction;
			if (flag2)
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

	private float VolumeFromPosition(int y, RegionInfo control)
	{
		// This is the same position-to-volume mapping as the click handling in SetLocation.
		return Math.Min(1f, Math.Max(1f - (float)(y - control.GetBounds().Top - SliderTopMargin) / (float)GetSettings().HeightSliders, 0f)) * (float)(maxVolume - minVolume) + (float)minVolume;
	}

	internal override bool HitTest(int x, int y, int origX, int origY, Size controlSize)
	{
		// While expanded, the popup rectangle counts as a hit as well; its edges are exclusive.
		return isCollapsed ? base.HitTest(x, y, origX, origY, controlSize) : ((x > popupLeft && x < popupLeft + popupWidth && y > popupTop && y < popupTop + popupHeight) || base.HitTest(x, y, origX, origY, controlSize));
	}
}
