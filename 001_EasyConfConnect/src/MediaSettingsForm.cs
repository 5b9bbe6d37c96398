/*
 * A settings window that loads camera, resolution, microphone, speaker and language choices from
 * global settings and writes user changes back to GlobalObjects.topSettings, saving them and
 * asking the video or audio side to restart. The constructor fills the combos and check boxes
 * while `initialized` is false, so the change handlers ignore those programmatic updates. Audio
 * devices are listed on a thread-pool task through WASAPI, and the results are marshalled to the
 * UI thread. `inputComboReady` and `outputComboReady` mute the device handlers while a combo is
 * being refilled. Microphone and speaker choices are kept as most-recent-first lists of at most
 * ten entries, and refilling a combo selects the first entry in that list that is still present.
 */
#nullable disable
using EasyConfConnect;
using EasyConfConnectLibV2.Net;
using EasyConfConnectLibV2.Net.Models;
using GlobalSharedDataLib.GalmeTo.Models;
using GlobalSharedDataLib.GalmeTo.Models.Enums;
using NAudio.CoreAudioApi;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows.Forms;
using WasapiSpace;
using static WasapiSpace.WasapiInterface;

public sealed class MediaSettingsForm : Form
{
	/// <summary>
	/// Null while the scope is closed; ScopeButton_Click creates it on one click and stops and
	/// clears it on the next.
	/// </summary>
	private SpeedMonitor speedMonitor;

	private GroupBox serverGroupBox;

	private TextBox serverAddressTextBox;

	private PictureBox logoPictureBox;

	private ComboBox cameraComboBox;

	private Label cameraLabel;

	private ComboBox microphoneComboBox;

	private ComboBox speakerComboBox;

	private Label microphoneLabel;

	private Label speakerLabel;

	private Label portLabel;

	private Label ipLabel;

	private NumericUpDown serverPortNumeric;

	private Button reconnectAudioButton;

	private RichTextBox infoTextBox;

	private Label resolutionLabel;

	private ComboBox resolutionComboBox;

	private Button updateResolutionButton;

	private GroupBox advancedGroupBox;

	private CheckBox topMostCheckBox;

	private CheckBox echoSuppressorCheckBox;

	private CheckBox agcCheckBox;

	private Button manageButtonsButton;

	private Button manageSoundButton;

	private GroupBox micSettingsGroupBox;

	private GroupBox resolutionGroupBox;

	private NotifyIcon notifyIcon;

	private Button scopeButton;

	private Panel infoPanel;

	private CheckBox hearWhenSpeakingCheckBox;

	private Button reconnectVideoButton;

	private Button totalResetButton;

	private TabControl tabControl;

	private TabPage settingsTabPage;

	private TabPage advancedTabPage;

	private ImageList tabImageList;

	/// <summary>
	/// False while speakerComboBox is being refilled or re-enabled, so
	/// SpeakerComboBox_SelectedIndexChanged does not treat the refill as a user choice.
	/// </summary>
	private bool outputComboReady = false;

	/// <summary>
	/// The same guard for microphoneComboBox, checked by the inline SelectedIndexChanged handler
	/// built in InitializeComponent.
	/// </summary>
	private bool inputComboReady = false;

	private TabPage logsTabPage;

	public System.Drawing.Icon formIcon = null;

	/// <summary>
	/// Becomes true only at the end of the constructor; handlers that test it skip the events
	/// raised while the controls are first filled.
	/// </summary>
	private bool initialized = false;

	private GroupBox generalGroupBox;

	private TabPage windowsTabPage;

	private Button showControlWindowButton;

	private CheckBox autoShowControlCheckBox;

	private CheckBox localVideoVisibleCheckBox;

	private Button localVideoButton;

	private CheckBox faceVideoVisibleCheckBox;

	private Button remoteVideoButton;

	private Button faceWindowButton;

	private CheckBox remoteVideoVisibleCheckBox;

	private Button manualUpdateButton;

	private Label languageLabel;

	private ComboBox languageComboBox;

	private Button tryAutomaticButton;

	private Button editServerButton;

	/// <summary>
	/// Owns the NotifyIcon and ImageList so Dispose releases them.
	/// </summary>
	private System.ComponentModel.IContainer components = null;

	public MediaSettingsForm()
	{

		// The window is owned by the main display view only when that view exists, and it then
		// stays out of the taskbar.
		if (FormEasyConfConnect.main != null && FormEasyConfConnect.main.mainDisplayView != null)
		{
			Owner = FormEasyConfConnect.main.mainDisplayView;
			ShowInTaskbar = false;
		}
		InitializeComponent();
		if (VideoGrabberController.CameraHome.VideoGrabberWrap != null)
		{
			FillVideoCombo(cameraComboBox, VideoGrabberController.CameraHome.VideoGrabberWrap.CameraNames, VideoGrabberController.CameraHome.VideoGrabberWrap.CameraIndex);
			FillVideoCombo(resolutionComboBox, VideoGrabberController.CameraHome.VideoGrabberWrap.Resolutions, VideoGrabberController.CameraHome.VideoGrabberWrap.GetResolutionIndex());
		}
		else
		{
			Console.WriteLine(nameof(VideoGrabberController.CameraHome.VideoGrabberWrap) + " is null");
		}
		// "{today}" must be replaced before string.Format runs, because string.Format throws
		// FormatException on a brace token that is not a numeric format item.
		infoTextBox.Text = infoTextBox.Text.Replace("{today}", DateTime.Now.ToString("ddd - a hh:mm - MMM dd yyyy"));
		infoTextBox.Text = string.Format(infoTextBox.Text, 12, 0, 96, 120000096);
		serverPortNumeric.Value = GlobalObjects.topSettings.homeUserAccountData.ServerPort;
		// Device enumeration runs on the thread pool, so LoadAudioDevices and its helpers reach
		// the combos through ThreadSafeUi or Invoke.
		Task.Run(delegate
		{
			LoadAudioDevices();
		});
		// Selects the first microphone only when no preferred input ID is saved and the combo
		// already holds items at this point.
		if (GlobalObjects.topSettings.applicationSettings.audioInputs[0].PreferredInputs[0].PreferredID == string.Empty && microphoneComboBox.Items.Count > 0)
		{
			microphoneComboBox.SelectedIndex = 0;
		}
		if (GlobalObjects.topSettings.MainCameraInputName == string.Empty && cameraComboBox.Items.Count > 0)
		{
			cameraComboBox.SelectedIndex = 0;
		}

		topMostCheckBox.Checked = GlobalObjects.topSettings.MainWindowTopMost;
		echoSuppressorCheckBox.Checked = GlobalObjects.topSettings.applicationSettings.audioInputs[0].UseEchoSuppressor;
		agcCheckBox.Checked = GlobalObjects.topSettings.applicationSettings.audioInputs[0].UseAGC;
		// Resolution updates from the grabber refill resolutionComboBox; the closing handler
		// removes this subscription.
		if (VideoGrabberController.CameraHome.VideoGrabberWrap != null)
		{
			VideoGrabberController.CameraHome.VideoGrabberWrap.ResolutionsChanged += OnResolutionsChanged;
		}
		base.Icon = Icon.ExtractAssociatedIcon(Application.ExecutablePath);
		autoShowControlCheckBox.Checked = GlobalObjects.topSettings.AutoOpenControlWindow;
		// The windows tab is removed or re-added depending on the stream channel's
		// ShowManageButtons flag.
		SetAdvancedTabVisible(FormEasyConfConnect.MainLiveAudioVideoStream.StreamChannel.ShowManageButtons);
		localVideoVisibleCheckBox.Checked = GlobalObjects.topSettings.ShowVideoWindowLocal;
		remoteVideoVisibleCheckBox.Checked = GlobalObjects.topSettings.ShowVideoWindow_1;
		faceVideoVisibleCheckBox.Checked = GlobalObjects.topSettings.ShowVideoWindow_2;
		hearWhenSpeakingCheckBox.Checked = GlobalObjects.topSettings.AutoListenToFloorWhenSpeaking;
		if (GlobalObjects.IsSlowMachine)
		{
			echoSuppressorCheckBox.Visible = false;
		}
		FillLanguageCombo();
		// Set last, after every control above has been given its stored value.
		initialized = true;
		Text = Application.ProductVersion + ResourceStrings.Text3;
	}

	/// <summary>
	/// Stays -1 until a resolution is picked in resolutionComboBox; the handler sets both values
	/// together.
	/// </summary>
	internal static int selectedVideoWidth = -1;

	internal static int selectedVideoHeight = -1;

	/// <summary>
	/// Each translation key is passed through ResourceMap.MatchPrefix, and the result is read as
	/// comma-separated parts. The first part is compared with the current language code, and the
	/// last part is the text shown and used for sorting. For an entry of the form "code,Name",
	/// "Name" is shown and selected when "code" equals Localization.GetLanguage(). If nothing
	/// matches, the index passed on is -1.
	/// </summary>
	private void FillLanguageCombo()
	{
		List<string> list = (from na in Localization.Translations.FirstTableKeys()
			select ResourceMap.MatchPrefix(na)).OrderBy((string a) => a.Split(',').Last()).ToList();
		int index = list.FindIndex((string a) => a.Split(',').First() == Localization.GetLanguage());
		ThreadSafeUi.SetComboItemsAndIndex((from a in list
				select a.Split(',').Last()).ToList(), languageComboBox, index);
	}

	/// <summary>
	/// This only toggles windowsTabPage. Re-inserting it at index 1 puts it back right after the
	/// Settings tab, and the Contains check stops it from being added twice.
	/// </summary>
	internal void SetAdvancedTabVisible(bool a)
	{
		if (!a)
		{
			tabControl.TabPages.Remove(windowsTabPage);
		}
		else if (!tabControl.TabPages.Contains(windowsTabPage))
		{
			tabControl.TabPages.Insert(1, windowsTabPage);
		}
	}

	/// <summary>
	/// Each combo first gets a single disabled "default" item while the WASAPI devices are listed.
	/// Input items use the MMDevice ID as key and the description as label. Any exception ends the
	/// method quietly, which can leave a combo disabled with only "default" in it.
	/// </summary>
	internal void LoadAudioDevices()
	{
		try
		{
			inputComboReady = false;
			ThreadSafeUi.SetControlEnabledSafe(false, microphoneComboBox);
			ThreadSafeUi.SetComboItemsAndIndex(new string[1] { "default" }, microphoneComboBox, 0);
			inputComboReady = true;
			outputComboReady = false;
			ThreadSafeUi.SetControlEnabledSafe(false, speakerComboBox);
			ThreadSafeUi.SetComboItemsAndIndex(new string[1] { "default" }, speakerComboBox, 0);
			outputComboReady = true;
			WasapiSpace.WasapiInterface.InitialiseWasapiInputDevices(out var inputDevices);

			List<LabelItem> list = inputDevices.Select(delegate(WasapiSpace.WasapiInterface.AudioDeviceComboItem a)
			{

				string key = ((MMDevice)a.Device).ID;
				WasapiSpace.WasapiInterface.AudioDeviceComboItem wasapiAudioDeviceComboItem = a;
				return new LabelItem(key, wasapiAudioDeviceComboItem.Description);
			}).ToList();
			FillInputCombo(list, microphoneComboBox, GlobalObjects.topSettings.applicationSettings.audioInputs[0]);
			// Enabling the combo is wrapped in the ready flag so a selection event raised
			// meanwhile is ignored.
			inputComboReady = false;
			ThreadSafeUi.SetControlEnabledSafe(true, microphoneComboBox);
			inputComboReady = true;

			List<WasapiSpace.WasapiInterface.AudioDeviceComboItem> list2 = GetWasapiControlsOutput(false);
			List<LabelItem> array = list2.Select(delegate(WasapiSpace.WasapiInterface.AudioDeviceComboItem a)
			{

				string key = ((MMDevice)a.Device).ID;
				WasapiSpace.WasapiInterface.AudioDeviceComboItem wasapiAudioDeviceComboItem = a;
				return new LabelItem(key, wasapiAudioDeviceComboItem.Description);
			}).ToList();
			// Output items are built the same way as input items, but FillOutputCombo matches
			// preferences against the label rather than the key.
			FillOutputCombo(array);
			outputComboReady = false;
			ThreadSafeUi.SetControlEnabledSafe(true, speakerComboBox);
			outputComboReady = true;
		}
		catch
		{
		}
	}

	/// <summary>
	/// When called from a worker thread, the method re-runs itself through Invoke on the UI thread.
	/// PreferredIDs is walked in order and the first stored name equal to an item's label wins. For
	/// example, with PreferredIDs [B, A] and items [A, B], index 1 is selected. If nothing matches,
	/// no item is selected.
	/// </summary>
	private void FillOutputCombo(List<LabelItem> items)
	{
		if (speakerComboBox.InvokeRequired)
		{
			speakerComboBox.Invoke(new Action(delegate
			{
				FillOutputCombo(items);
			}));
			return;
		}
		outputComboReady = false;
		try
		{
			speakerComboBox.Items.Clear();
			ComboBox.ObjectCollection comboItems = speakerComboBox.Items;
			object[] itemArray = items.ToArray();
			comboItems.AddRange(itemArray);
			foreach (string preferredID in GlobalObjects.topSettings.applicationSettings.audioOutputs[0].PreferredIDs)
			{
				for (int j = 0; j < items.Count; j++)
				{
					if (items[j].Label == preferredID)
					{
						speakerComboBox.SelectedIndex = j;
						return;
					}
				}
			}
		}
		finally
		{
			// Runs on the early return as well, so the flag is never left false.
			outputComboReady = true;
		}
	}

	/// <summary>
	/// The AudioInputs object is stored in combo.Tag, where the microphone selection handler reads
	/// it back. Preferences are matched by device ID in list order, and the first hit selects that
	/// item and stops.
	/// </summary>
	private void FillInputCombo(List<LabelItem> items, ComboBox combo, AudioInputs inputs)
	{
		try
		{
			if (combo.InvokeRequired)
			{
				combo.Invoke(new Action(delegate
				{
					FillInputCombo(items, combo, inputs);
				}));
				return;
			}
			inputComboReady = false;
			try
			{
				combo.Tag = inputs;
				combo.Items.Clear();
				ComboBox.ObjectCollection comboItems = combo.Items;
				object[] itemArray = items.ToArray();
				comboItems.AddRange(itemArray);
				foreach (AudioInputPreferences preferredInput in inputs.PreferredInputs)
				{
					for (int j = 0; j < items.Count; j++)
					{
						try
						{
							if (items[j].Key == preferredInput.PreferredID)
							{
								combo.SelectedIndex = j;
								return;
							}
						}
						catch { Console.WriteLine(j + "Error"); }
					}
				}
			}
			finally
			{
				inputComboReady = true;
			}
		}
		catch
		{
		}
	}

	/// <summary>
	/// Setting SelectedIndex raises SelectedIndexChanged. Once `initialized` is true, a call from
	/// OnResolutionsChanged therefore re-runs the resolution parsing and signals the grabber. An
	/// index outside the item range clears the selection, and any exception is swallowed.
	/// </summary>
	public static void FillVideoCombo(ComboBox combo, string values, int selectedIndex)
	{
		try
		{
			combo.Items.Clear();
			foreach (string item in SplitCsv(values))
			{
				combo.Items.Add(item);
			}
			if (selectedIndex >= 0 && selectedIndex < combo.Items.Count)
			{
				combo.SelectedIndex = selectedIndex;
			}
			else
			{
				combo.SelectedIndex = -1;
			}
		}
		catch
		{
		}
	}

	/// <summary>
	/// Splits on ';' and keeps empty parts, so "a;;b" yields three items. Null or empty input
	/// yields an empty list.
	/// </summary>
	internal static IList<string> SplitCsv(string values)
	{
		IList<string> list = new List<string>();
		if (!string.IsNullOrEmpty(values))
		{
			string[] array = Regex.Split(values, ";");
			foreach (string item in array)
			{
				list.Add(item);
			}
		}
		return list;
	}

	public void RefreshCameraList()
	{
		if (InvokeRequired)
		{

			// Re-enters itself on the UI thread and does the refill there.
			Invoke(new Action(RefreshCameraList));
		}
		else if (VideoGrabberController.CameraHome != null && VideoGrabberController.CameraHome.VideoGrabberWrap != null)
		{
			FillVideoCombo(cameraComboBox, VideoGrabberController.CameraHome.VideoGrabberWrap.CameraNames, VideoGrabberController.CameraHome.VideoGrabberWrap.CameraIndex);
		}
	}

	private void OnResolutionsChanged(object sender, EventArgs e)
	{
		FillVideoCombo(resolutionComboBox, VideoGrabberController.CameraHome.VideoGrabberWrap.Resolutions, VideoGrabberController.CameraHome.VideoGrabberWrap.GetResolutionIndex());
	}

	/// <summary>
	/// Removes the handler added in the constructor so no resolution callback reaches a
	/// closed form.
	/// </summary>
	private void MediaSettingsForm_FormClosing(object sender, FormClosingEventArgs e)
	{
		if (VideoGrabberController.CameraHome.VideoGrabberWrap != null)
		{
			VideoGrabberController.CameraHome.VideoGrabberWrap.ResolutionsChanged -= OnResolutionsChanged;
		}
		GalmeTo.GlobalObjects.SaveSettings();
	}

	/// <summary>
	/// Stores the camera by its displayed name, saves the settings, then sets refreshSignal so the
	/// grabber picks up the new camera.
	/// </summary>
	private void CameraComboBox_SelectedIndexChanged(object sender, EventArgs e)
	{
		if (initialized)
		{
			GlobalObjects.topSettings.MainCameraInputName = cameraComboBox.Text;
			GalmeTo.GlobalObjects.SaveSettings();
			VideoGrabberController.refreshSignal.Set();
		}
	}

	/// <summary>
	/// The spoken-for name is moved to the front of PreferredIDs, with older copies removed first
	/// and an eleventh entry dropped. For example, [B, A, C] with A selected becomes [A, B, C]. The
	/// audio device is then flagged for restart and the main form for refresh.
	/// </summary>
	private void SpeakerComboBox_SelectedIndexChanged(object sender, EventArgs e)
	{
		if (initialized && outputComboReady)
		{
			AudioOutputs audioOutputs = GlobalObjects.topSettings.applicationSettings.audioOutputs[0];
			audioOutputs.Name = speakerComboBox.SelectedItem.ToString();
			for (int num = audioOutputs.PreferredIDs.Count - 1; num >= 0; num--)
			{
				if (audioOutputs.PreferredIDs[num] == audioOutputs.Name)
				{
					audioOutputs.PreferredIDs.RemoveAt(num);
				}
			}

			audioOutputs.PreferredIDs.Insert(0, audioOutputs.Name);
			if (audioOutputs.PreferredIDs.Count > 10)
			{
				audioOutputs.PreferredIDs.RemoveAt(10);
			}
			audioOutputs.DoRestartAudioDevice = true;
			FormEasyConfConnect.main.refreshPending = true;
			GalmeTo.GlobalObjects.SaveSettings();
		}
	}
	/// <summary>
	/// Saves the current settings before opening the settings file.
	/// </summary>
	private void ReconnectAudioButton_Click(object sender, EventArgs e)
	{
		GalmeTo.GlobalObjects.SaveSettings();
		FormEasyConfConnect.main.OpenSettingsFile();
	}

	/// <summary>
	/// The text is expected as "WIDTHxHEIGHT" followed by optional whitespace-separated words.
	/// Split with an empty separator array splits on whitespace, so "640x480 30fps" gives width 640
	/// and height 480.
	/// </summary>
	private void ResolutionComboBox_SelectedIndexChanged(object sender, EventArgs e)
	{
		if (initialized)
		{
			string text = resolutionComboBox.Text;
			string[] array = text.Split(Array.Empty<char>());
			string[] array2 = array[0].Split('x');
			selectedVideoWidth = int.Parse(array2[0]);
			selectedVideoHeight = int.Parse(array2[1]);
			VideoGrabberController.refreshSignal.Set();
		}
	}

	private void UpdateResolutionButton_Click(object sender, EventArgs e)
	{
		VideoGrabberController.CameraHome.VideoGrabberWrap.FindPossibleResolutions(GlobalObjects.topSettings.MainCameraInputName);
	}

	/// <summary>
	/// Not guarded by `initialized`, so setting Checked in the constructor also applies the stored
	/// value to the main display view.
	/// </summary>
	private void TopMostCheckBox_CheckedChanged(object sender, EventArgs e)
	{
		GlobalObjects.topSettings.MainWindowTopMost = topMostCheckBox.Checked;
		FormEasyConfConnect.main.mainDisplayView.TopMost = topMostCheckBox.Checked;
	}

	/// <summary>
	/// Each toggle after construction restarts the first audio input so the new echo setting takes
	/// effect.
	/// </summary>
	private void EchoSuppressorCheckBox_CheckedChanged(object sender, EventArgs e)
	{
		if (initialized)
		{
			GlobalObjects.topSettings.applicationSettings.audioInputs[0].UseEchoSuppressor = echoSuppressorCheckBox.Checked;
			GlobalObjects.topSettings.applicationSettings.audioInputs[0].RestartAudio();
		}
	}

	private void AgcCheckBox_CheckedChanged(object sender, EventArgs e)
	{
		if (initialized)
		{
			GlobalObjects.topSettings.applicationSettings.audioInputs[0].UseAGC = agcCheckBox.Checked;
			GlobalObjects.topSettings.applicationSettings.audioInputs[0].RestartAudio();
		}
	}

	private void ManageButtonsButton_Click(object sender, EventArgs e)
	{
		AudioStreamPlayer.AudioChannel2.PrepareState();
	}

	private void ManageSoundButton_Click(object sender, EventArgs e)
	{
		ProxySettingsForm.ShowSingleInstance(this);
	}

	/// <summary>
	/// Each sample the monitor reports is shown on the button with two digits on each side of the
	/// point, so 3.14159 appears as "03.14".
	/// </summary>
	private void ScopeButton_Click(object sender, EventArgs e)
	{
		if (speedMonitor == null)
		{
			speedMonitor = new SpeedMonitor();
			speedMonitor.AddSampleListener(delegate(double value)
			{
				ThreadSafeUi.SetControlTextSafe(value.ToString("00.00"), scopeButton);
			});
			scopeButton.Text = "Close scope";
		}
		else
		{
			speedMonitor.Stop();
			scopeButton.Text = "Open scope";
			speedMonitor = null;
		}
	}

	private void ShowControlWindowButton_Click(object sender, EventArgs e)
	{
		FormEasyConfConnect.main.OpenControlForm();
	}

	/// <summary>
	/// These visibility check boxes only record the setting; the windows themselves are opened by
	/// the buttons beside them.
	/// </summary>
	private void AutoShowControlCheckBox_CheckedChanged(object sender, EventArgs e)
	{
		GlobalObjects.topSettings.AutoOpenControlWindow = autoShowControlCheckBox.Checked;
	}

	private void LocalVideoVisibleCheckBox_CheckedChanged(object sender, EventArgs e)
	{
		GlobalObjects.topSettings.ShowVideoWindowLocal = localVideoVisibleCheckBox.Checked;
	}

	private void RemoteVideoVisibleCheckBox_CheckedChanged(object sender, EventArgs e)
	{
		GlobalObjects.topSettings.ShowVideoWindow_1 = remoteVideoVisibleCheckBox.Checked;
	}

	private void LocalVideoButton_Click(object sender, EventArgs e)
	{
		FormEasyConfConnect.main.ShowLocalVideoWindow();
	}

	private void RemoteVideoButton_Click(object sender, EventArgs e)
	{
		FormEasyConfConnect.main.ShowRemoteVideoWindow();
	}

	private void FaceVideoVisibleCheckBox_CheckedChanged(object sender, EventArgs e)
	{
		GlobalObjects.topSettings.ShowVideoWindow_2 = faceVideoVisibleCheckBox.Checked;
	}

	private void FaceWindowButton_Click(object sender, EventArgs e)
	{
		FormEasyConfConnect.main.ShowFaceVideoWindow();
	}

	private void HearWhenSpeakingCheckBox_CheckedChanged(object sender, EventArgs e)
	{
		GlobalObjects.topSettings.AutoListenToFloorWhenSpeaking = hearWhenSpeakingCheckBox.Checked;
	}

	/// <summary>
	/// Audio is restarted first, and DoEvents lets pending messages run. Devices are then re-listed
	/// in the background, cameras are enumerated again, the grabber is signalled, and the camera
	/// combo is refilled.
	/// </summary>
	private void ReconnectVideoButton_Click(object sender, EventArgs e)
	{
		FormEasyConfConnect.main.StartAudio();
		Application.DoEvents();
		Task.Run(ReloadAudioDevices);
		VideoGrabberController.CameraHome.VideoGrabberWrap.EnumerateCameras();
		VideoGrabberController.refreshSignal.Set();
		RefreshCameraList();
	}

	private void TotalResetButton_Click(object sender, EventArgs e)
	{
		// Only OK proceeds; it clears the ignored thumbprint and the stored audio settings.
		if (MessageBox.Show("Total reset to defaults -\r\nThis will stop the application and remove all saved data which you can then choose your wanted settings from a fresh start", "Are you sure?", MessageBoxButtons.OKCancel) == DialogResult.OK)
		{
			FormEasyConfConnect.MainLiveAudioVideoStream.StreamChannel.LastIgnoredThumPrint = string.Empty;
			GlobalObjects.topSettings.applicationSettings.AudioSettings.Clear();
		}
	}

	private void ManualUpdateButton_Click(object sender, EventArgs e)
	{
		// One instance is kept in GalmeTo.GlobalObjects.EchoTest and reused on later clicks.
		if (GalmeTo.GlobalObjects.EchoTest == null)
		{
			GalmeTo.GlobalObjects.EchoTest = new EchoTestForm(null);
		}
		GalmeTo.GlobalObjects.EchoTest?.ShowFormSafely();
	}

	/// <summary>
	/// The displayed name is mapped back to its translation key by repeating the MatchPrefix
	/// transform. The code part of that key becomes LanguageSelection, the language is switched,
	/// and the screen is redrawn.
	/// </summary>
	private void LanguageComboBox_SelectedIndexChanged(object sender, EventArgs e)
	{
		if (initialized)
		{
			string selection = languageComboBox.SelectedItem.ToString();
			string selection2 = Localization.Translations.FirstTableKeys().FirstOrDefault((string n) => (ResourceMap.MatchPrefix(n).Split(',').Last()) == selection);
			string text = selection2.Split(',').First();
			GlobalObjects.topSettings.LanguageSelection = text;
			Localization.SetLanguage(GlobalObjects.topSettings.LanguageSelection);
			TemplateHandler.Instance.UpdateScreen();
		}
	}

	protected override void Dispose(bool disposing)
	{
		if (disposing && components != null)
		{
			components.Dispose();
		}
		base.Dispose(disposing);
	}

	/// <summary>
	/// Builds a tab control with four pages, plus three group boxes at y 371 and below. A client
	/// height of 315 hides those boxes unless the form is resized towards its 1200 maximum. The
	/// Edit button stores the typed address and port and marks the stream for a manual disconnect.
	/// The microphone handler moves the chosen device's existing preference object, or a new one,
	/// to the front of PreferredInputs and caps the list at ten. It then restarts that input and
	/// saves the settings.
	/// </summary>
	private void InitializeComponent()
	{
		components = new System.ComponentModel.Container();
		System.ComponentModel.ComponentResourceManager componentResourceManager = new System.ComponentModel.ComponentResourceManager(typeof(MediaSettingsForm));
		serverGroupBox = new GroupBox();
		editServerButton = new Button();
		tryAutomaticButton = new Button();
		portLabel = new Label();
		ipLabel = new Label();
		serverPortNumeric = new NumericUpDown();
		serverAddressTextBox = new TextBox();
		cameraComboBox = new ComboBox();
		cameraLabel = new Label();
		microphoneComboBox = new ComboBox();
		speakerComboBox = new ComboBox();
		microphoneLabel = new Label();
		speakerLabel = new Label();
		reconnectAudioButton = new Button();
		infoTextBox = new RichTextBox();
		resolutionLabel = new Label();
		resolutionComboBox = new ComboBox();
		updateResolutionButton = new Button();
		advancedGroupBox = new GroupBox();
		manageButtonsButton = new Button();
		scopeButton = new Button();
		topMostCheckBox = new CheckBox();
		echoSuppressorCheckBox = new CheckBox();
		agcCheckBox = new CheckBox();
		manageSoundButton = new Button();
		micSettingsGroupBox = new GroupBox();
		hearWhenSpeakingCheckBox = new CheckBox();
		totalResetButton = new Button();
		resolutionGroupBox = new GroupBox();
		notifyIcon = new NotifyIcon(components);
		infoPanel = new Panel();
		tabControl = new TabControl();
		settingsTabPage = new TabPage();
		reconnectVideoButton = new Button();
		windowsTabPage = new TabPage();
		showControlWindowButton = new Button();
		autoShowControlCheckBox = new CheckBox();
		localVideoVisibleCheckBox = new CheckBox();
		remoteVideoVisibleCheckBox = new CheckBox();
		localVideoButton = new Button();
		faceWindowButton = new Button();
		faceVideoVisibleCheckBox = new CheckBox();
		remoteVideoButton = new Button();
		advancedTabPage = new TabPage();
		generalGroupBox = new GroupBox();
		manualUpdateButton = new Button();
		languageLabel = new Label();
		languageComboBox = new ComboBox();
		logsTabPage = new TabPage();
		logoPictureBox = new PictureBox();
		tabImageList = new ImageList(components);
		serverGroupBox.SuspendLayout();
		((System.ComponentModel.ISupportInitialize)serverPortNumeric).BeginInit();
		advancedGroupBox.SuspendLayout();
		micSettingsGroupBox.SuspendLayout();
		resolutionGroupBox.SuspendLayout();
		infoPanel.SuspendLayout();
		tabControl.SuspendLayout();
		settingsTabPage.SuspendLayout();
		windowsTabPage.SuspendLayout();
		advancedTabPage.SuspendLayout();
		generalGroupBox.SuspendLayout();
		logsTabPage.SuspendLayout();
		((System.ComponentModel.ISupportInitialize)logoPictureBox).BeginInit();
		SuspendLayout();
		
		serverGroupBox.Controls.Add(editServerButton);
		serverGroupBox.Controls.Add(tryAutomaticButton);
		serverGroupBox.Controls.Add(portLabel);
		serverGroupBox.Controls.Add(ipLabel);
		serverGroupBox.Controls.Add(serverPortNumeric);
		serverGroupBox.Controls.Add(serverAddressTextBox);
		serverGroupBox.Location = new System.Drawing.Point(14, 371);
		serverGroupBox.Margin = new System.Windows.Forms.Padding(2);
		serverGroupBox.Name = "gb_CAMERA";
		serverGroupBox.Padding = new System.Windows.Forms.Padding(2);
		serverGroupBox.Size = new System.Drawing.Size(671, 51);
		serverGroupBox.TabIndex = 3;
		serverGroupBox.TabStop = false;
		serverGroupBox.Text = "Video app server details";
		
		editServerButton.Location = new System.Drawing.Point(598, 17);
		editServerButton.Margin = new System.Windows.Forms.Padding(5, 3, 5, 3);
		editServerButton.Name = "cb_CAM_EDIT";
		editServerButton.Size = new System.Drawing.Size(66, 29);
		editServerButton.TabIndex = 150;
		editServerButton.Text = "Edit";
		editServerButton.UseVisualStyleBackColor = true;
		
		editServerButton.Click += delegate
		{
			GlobalObjects.topSettings.homeUserAccountData.ServerAddress = serverAddressTextBox.Text;
			GlobalObjects.topSettings.homeUserAccountData.ServerPort = (int)serverPortNumeric.Value;
			GlobalObjects.topSettings.UseAlternativePort = false;
			FormEasyConfConnect.MainLiveAudioVideoStream.StreamChannel.DisconnectedReason = EnumDisconnectedReason.ManualDisconnect;
		};
		tryAutomaticButton.Location = new System.Drawing.Point(441, 17);
		tryAutomaticButton.Margin = new System.Windows.Forms.Padding(5, 3, 5, 3);
		tryAutomaticButton.Name = "cb_RESET_ADDRESS";
		tryAutomaticButton.Size = new System.Drawing.Size(153, 29);
		tryAutomaticButton.TabIndex = 133;
		tryAutomaticButton.Text = "TRY AUTOMATIC";
		tryAutomaticButton.UseVisualStyleBackColor = true;
		
		tryAutomaticButton.Click += delegate
		{
			ReceiveStreamClass.DEBUGmanualPort = (int)serverPortNumeric.Value;
			ReceiveStreamClass.DEBUGmanualAddress = serverAddressTextBox.Text;
			FormEasyConfConnect.MainLiveAudioVideoStream.StreamChannel.DisconnectedReason = EnumDisconnectedReason.ManualDisconnect;
		};
		portLabel.AutoSize = true;
		portLabel.Location = new System.Drawing.Point(295, 25);
		portLabel.Margin = new System.Windows.Forms.Padding(5, 0, 5, 0);
		portLabel.Name = "label7";
		portLabel.Size = new System.Drawing.Size(31, 16);
		portLabel.TabIndex = 124;
		portLabel.Text = "Port";
		
		ipLabel.AutoSize = true;
		ipLabel.Location = new System.Drawing.Point(9, 23);
		ipLabel.Margin = new System.Windows.Forms.Padding(5, 0, 5, 0);
		ipLabel.Name = "label10";
		ipLabel.Size = new System.Drawing.Size(19, 16);
		ipLabel.TabIndex = 123;
		ipLabel.Text = "IP";
		
		serverPortNumeric.Location = new System.Drawing.Point(337, 21);
		serverPortNumeric.Margin = new System.Windows.Forms.Padding(5, 3, 5, 3);
		serverPortNumeric.Maximum = new decimal(new int[4] { 65535, 0, 0, 0 });
		serverPortNumeric.Name = "nud_USER_PORT";
		serverPortNumeric.Size = new System.Drawing.Size(94, 22);
		serverPortNumeric.TabIndex = 5;
		serverPortNumeric.Value = new decimal(new int[4] { 1, 0, 0, 0 });
		
		serverPortNumeric.ValueChanged += delegate
		{
		};
		serverAddressTextBox.Location = new System.Drawing.Point(39, 21);
		serverAddressTextBox.Margin = new System.Windows.Forms.Padding(2);
		serverAddressTextBox.Name = "tb_USER_ADDRESS";
		serverAddressTextBox.Size = new System.Drawing.Size(245, 22);
		serverAddressTextBox.TabIndex = 2;
		
		serverAddressTextBox.TextChanged += delegate
		{
		};
		cameraComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
		cameraComboBox.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
		cameraComboBox.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
		cameraComboBox.FormattingEnabled = true;
		cameraComboBox.Location = new System.Drawing.Point(182, 35);
		cameraComboBox.Margin = new System.Windows.Forms.Padding(5, 3, 5, 3);
		cameraComboBox.Name = "cmb_CAMERA";
		cameraComboBox.Size = new System.Drawing.Size(345, 21);
		cameraComboBox.TabIndex = 117;
		
		cameraComboBox.SelectedIndexChanged += CameraComboBox_SelectedIndexChanged;
		cameraLabel.AutoSize = true;
		cameraLabel.Location = new System.Drawing.Point(17, 38);
		cameraLabel.Margin = new System.Windows.Forms.Padding(5, 0, 5, 0);
		cameraLabel.Name = "label6";
		cameraLabel.Size = new System.Drawing.Size(62, 16);
		cameraLabel.TabIndex = 118;
		cameraLabel.Text = "Camera :";
		
		microphoneComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
		microphoneComboBox.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
		microphoneComboBox.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
		microphoneComboBox.FormattingEnabled = true;
		microphoneComboBox.Location = new System.Drawing.Point(182, 67);
		microphoneComboBox.Margin = new System.Windows.Forms.Padding(5, 3, 5, 3);
		microphoneComboBox.MaxDropDownItems = 20;
		microphoneComboBox.Name = "cmb_MICROPHONE";
		microphoneComboBox.Size = new System.Drawing.Size(345, 21);
		microphoneComboBox.TabIndex = 119;
		
		microphoneComboBox.SelectedIndexChanged += delegate(object a, EventArgs b)
		{
			if (initialized && inputComboReady)
			{
				ComboBox comboBox = a as ComboBox;
				
				if (comboBox != null)
				{
					if (comboBox.SelectedItem is LabelItem selectedItem)
					{
						AudioInputs audioInputs = (AudioInputs)comboBox.Tag;
						AudioInputPreferences audioInputPreferences = new AudioInputPreferences(selectedItem.Key, string.Empty);
						for (int num = audioInputs.PreferredInputs.Count - 1; num >= 0; num--)
						{
							if (audioInputs.PreferredInputs[num].PreferredID == selectedItem.Key)
							{
							
								audioInputPreferences = audioInputs.PreferredInputs[num];
								audioInputs.PreferredInputs.RemoveAt(num);
							}
						}

						audioInputs.PreferredInputs.Insert(0, audioInputPreferences);
						if (audioInputs.PreferredInputs.Count > 10)
						{
							audioInputs.PreferredInputs.RemoveAt(10);
						}
						audioInputs.RestartAudio();
						GalmeTo.GlobalObjects.SaveSettings();
					}
				}
			}
		};
		speakerComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
		speakerComboBox.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
		speakerComboBox.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
		speakerComboBox.FormattingEnabled = true;
		speakerComboBox.Location = new System.Drawing.Point(181, 99);
		speakerComboBox.Margin = new System.Windows.Forms.Padding(5, 3, 5, 3);
		speakerComboBox.MaxDropDownItems = 20;
		speakerComboBox.Name = "cmb_SPEAKER";
		speakerComboBox.Size = new System.Drawing.Size(346, 21);
		speakerComboBox.TabIndex = 120;
		
		speakerComboBox.SelectedIndexChanged += SpeakerComboBox_SelectedIndexChanged;
		microphoneLabel.AutoSize = true;
		microphoneLabel.Location = new System.Drawing.Point(17, 70);
		microphoneLabel.Margin = new System.Windows.Forms.Padding(5, 0, 5, 0);
		microphoneLabel.Name = "label4";
		microphoneLabel.Size = new System.Drawing.Size(154, 16);
		microphoneLabel.TabIndex = 121;
		microphoneLabel.Text = "Record Microphone/s :";
		
		speakerLabel.AutoSize = true;
		speakerLabel.Location = new System.Drawing.Point(17, 102);
		speakerLabel.Margin = new System.Windows.Forms.Padding(5, 0, 5, 0);
		speakerLabel.Name = "label3";
		speakerLabel.Size = new System.Drawing.Size(143, 16);
		speakerLabel.TabIndex = 122;
		speakerLabel.Text = "Playback Speaker/s : ";
		
		reconnectAudioButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
		reconnectAudioButton.Location = new System.Drawing.Point(8, 82);
		reconnectAudioButton.Margin = new System.Windows.Forms.Padding(5, 3, 5, 3);
		reconnectAudioButton.Name = "btnMAIN_RESET";
		reconnectAudioButton.Size = new System.Drawing.Size(300, 30);
		reconnectAudioButton.TabIndex = 128;
		reconnectAudioButton.Text = "Reconnect Audio";
		reconnectAudioButton.UseVisualStyleBackColor = true;
		
		reconnectAudioButton.Click += ReconnectAudioButton_Click;
		infoTextBox.BorderStyle = System.Windows.Forms.BorderStyle.None;
		infoTextBox.Dock = System.Windows.Forms.DockStyle.Fill;
		infoTextBox.Location = new System.Drawing.Point(1, 1);
		infoTextBox.Margin = new System.Windows.Forms.Padding(2);
		infoTextBox.Name = "textBox1";
		infoTextBox.ReadOnly = true;
		infoTextBox.Size = new System.Drawing.Size(457, 188);
		infoTextBox.TabIndex = 129;
		infoTextBox.Text = componentResourceManager.GetString("textBox1.Text");
		
		resolutionLabel.AutoSize = true;
		resolutionLabel.Location = new System.Drawing.Point(8, 19);
		resolutionLabel.Margin = new System.Windows.Forms.Padding(5, 0, 5, 0);
		resolutionLabel.Name = "label8";
		resolutionLabel.Size = new System.Drawing.Size(116, 16);
		resolutionLabel.TabIndex = 131;
		resolutionLabel.Text = "Resolution Override:";
		
		resolutionComboBox.Font = new System.Drawing.Font("Microsoft Sans Serif", 6.75f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
		resolutionComboBox.FormattingEnabled = true;
		resolutionComboBox.Location = new System.Drawing.Point(137, 17);
		resolutionComboBox.Margin = new System.Windows.Forms.Padding(5, 3, 5, 3);
		resolutionComboBox.Name = "cmb_RESOLUTION";
		resolutionComboBox.Size = new System.Drawing.Size(178, 20);
		resolutionComboBox.TabIndex = 130;
		
		resolutionComboBox.SelectedIndexChanged += ResolutionComboBox_SelectedIndexChanged;
		updateResolutionButton.Location = new System.Drawing.Point(335, 14);
		updateResolutionButton.Margin = new System.Windows.Forms.Padding(5, 3, 5, 3);
		updateResolutionButton.Name = "btn_SWITCH_RESOLUTION";
		updateResolutionButton.Size = new System.Drawing.Size(257, 29);
		updateResolutionButton.TabIndex = 132;
		updateResolutionButton.Text = "Update Resolution";
		updateResolutionButton.UseVisualStyleBackColor = true;
		
		updateResolutionButton.Click += UpdateResolutionButton_Click;
		advancedGroupBox.Controls.Add(manageButtonsButton);
		advancedGroupBox.Controls.Add(scopeButton);
		advancedGroupBox.Location = new System.Drawing.Point(14, 497);
		advancedGroupBox.Margin = new System.Windows.Forms.Padding(5, 3, 5, 3);
		advancedGroupBox.Name = "gb_ADVANCED";
		advancedGroupBox.Padding = new System.Windows.Forms.Padding(5, 3, 5, 3);
		advancedGroupBox.Size = new System.Drawing.Size(601, 154);
		advancedGroupBox.TabIndex = 135;
		advancedGroupBox.TabStop = false;
		
		manageButtonsButton.Location = new System.Drawing.Point(10, 19);
		manageButtonsButton.Margin = new System.Windows.Forms.Padding(5, 3, 5, 3);
		manageButtonsButton.Name = "cb_MANAGE_BUTTONS";
		manageButtonsButton.Size = new System.Drawing.Size(40, 29);
		manageButtonsButton.TabIndex = 143;
		manageButtonsButton.Text = "Manage Buttons";
		manageButtonsButton.UseVisualStyleBackColor = true;
		manageButtonsButton.Visible = false;
		
		manageButtonsButton.Click += ManageButtonsButton_Click;
		scopeButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
		scopeButton.Location = new System.Drawing.Point(62, 20);
		scopeButton.Margin = new System.Windows.Forms.Padding(2);
		scopeButton.Name = "btn_SCOPE_SPECTRUM";
		scopeButton.Size = new System.Drawing.Size(175, 29);
		scopeButton.TabIndex = 145;
		scopeButton.Text = "Open scope";
		scopeButton.UseVisualStyleBackColor = true;
		scopeButton.Visible = false;
		
		scopeButton.Click += ScopeButton_Click;
		topMostCheckBox.AutoSize = true;
		topMostCheckBox.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
		topMostCheckBox.Location = new System.Drawing.Point(8, 58);
		topMostCheckBox.Margin = new System.Windows.Forms.Padding(5, 3, 5, 3);
		topMostCheckBox.Name = "chk_MAIN_TOP";
		topMostCheckBox.Size = new System.Drawing.Size(235, 20);
		topMostCheckBox.TabIndex = 136;
		topMostCheckBox.Text = "Always on top of other applications";
		topMostCheckBox.UseVisualStyleBackColor = true;
		
		topMostCheckBox.CheckedChanged += TopMostCheckBox_CheckedChanged;
		echoSuppressorCheckBox.AutoSize = true;
		echoSuppressorCheckBox.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
		echoSuppressorCheckBox.Location = new System.Drawing.Point(8, 113);
		echoSuppressorCheckBox.Margin = new System.Windows.Forms.Padding(5, 3, 5, 3);
		echoSuppressorCheckBox.Name = "chk_MIC_ECHO";
		echoSuppressorCheckBox.Size = new System.Drawing.Size(143, 20);
		echoSuppressorCheckBox.TabIndex = 138;
		echoSuppressorCheckBox.Text = "Use echo suppressor";
		echoSuppressorCheckBox.UseVisualStyleBackColor = true;
		echoSuppressorCheckBox.Visible = false;
		
		echoSuppressorCheckBox.CheckedChanged += EchoSuppressorCheckBox_CheckedChanged;
		agcCheckBox.AutoSize = true;
		agcCheckBox.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
		agcCheckBox.Location = new System.Drawing.Point(8, 21);
		agcCheckBox.Margin = new System.Windows.Forms.Padding(5, 3, 5, 3);
		agcCheckBox.Name = "chk_MIC_DYNAMIC";
		agcCheckBox.Size = new System.Drawing.Size(132, 20);
		agcCheckBox.TabIndex = 140;
		agcCheckBox.Text = "Use AGC Audio";
		agcCheckBox.UseVisualStyleBackColor = true;
		
		agcCheckBox.CheckedChanged += AgcCheckBox_CheckedChanged;
		manageSoundButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
		manageSoundButton.Location = new System.Drawing.Point(8, 113);
		manageSoundButton.Margin = new System.Windows.Forms.Padding(5, 3, 5, 3);
		manageSoundButton.Name = "btn_MANAGE_SOUND";
		manageSoundButton.Size = new System.Drawing.Size(300, 30);
		manageSoundButton.TabIndex = 144;
		manageSoundButton.Text = "Manage Sound";
		manageSoundButton.UseVisualStyleBackColor = true;
		
		manageSoundButton.Click += ManageSoundButton_Click;
		micSettingsGroupBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
		micSettingsGroupBox.Controls.Add(hearWhenSpeakingCheckBox);
		micSettingsGroupBox.Controls.Add(agcCheckBox);
		micSettingsGroupBox.Controls.Add(echoSuppressorCheckBox);
		micSettingsGroupBox.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
		micSettingsGroupBox.Location = new System.Drawing.Point(346, 19);
		micSettingsGroupBox.Margin = new System.Windows.Forms.Padding(5, 3, 5, 3);
		micSettingsGroupBox.Name = "gb_MIC_SETTINGS";
		micSettingsGroupBox.Padding = new System.Windows.Forms.Padding(5, 3, 5, 3);
		micSettingsGroupBox.Size = new System.Drawing.Size(302, 174);
		micSettingsGroupBox.TabIndex = 145;
		micSettingsGroupBox.TabStop = false;
		micSettingsGroupBox.Text = "Mic Echo / dynamics";
		
		hearWhenSpeakingCheckBox.AutoSize = true;
		hearWhenSpeakingCheckBox.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
		hearWhenSpeakingCheckBox.Location = new System.Drawing.Point(8, 51);
		hearWhenSpeakingCheckBox.Margin = new System.Windows.Forms.Padding(5, 3, 5, 3);
		hearWhenSpeakingCheckBox.Name = "chk_HearWhenIspeak";
		hearWhenSpeakingCheckBox.Size = new System.Drawing.Size(252, 20);
		hearWhenSpeakingCheckBox.TabIndex = 155;
		hearWhenSpeakingCheckBox.Text = "Auto hear when you speak of group chat";
		hearWhenSpeakingCheckBox.UseVisualStyleBackColor = true;
		
		hearWhenSpeakingCheckBox.CheckedChanged += HearWhenSpeakingCheckBox_CheckedChanged;
		totalResetButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
		totalResetButton.Location = new System.Drawing.Point(8, 144);
		totalResetButton.Margin = new System.Windows.Forms.Padding(5, 3, 5, 3);
		totalResetButton.Name = "btn_TOTAL_RESET";
		totalResetButton.Size = new System.Drawing.Size(300, 30);
		totalResetButton.TabIndex = 158;
		totalResetButton.Text = "Total Reset to Defaults";
		totalResetButton.UseVisualStyleBackColor = true;
		
		totalResetButton.Click += TotalResetButton_Click;
		resolutionGroupBox.Controls.Add(resolutionComboBox);
		resolutionGroupBox.Controls.Add(resolutionLabel);
		resolutionGroupBox.Controls.Add(updateResolutionButton);
		resolutionGroupBox.Location = new System.Drawing.Point(16, 437);
		resolutionGroupBox.Margin = new System.Windows.Forms.Padding(5, 3, 5, 3);
		resolutionGroupBox.Name = "gb_SWITCH_RESOLUTION";
		resolutionGroupBox.Padding = new System.Windows.Forms.Padding(5, 3, 5, 3);
		resolutionGroupBox.Size = new System.Drawing.Size(600, 53);
		resolutionGroupBox.TabIndex = 146;
		resolutionGroupBox.TabStop = false;
		resolutionGroupBox.Text = "Alternative Camera Resolution";
		
		notifyIcon.Text = "Easy! Conf Connect";
		notifyIcon.Visible = true;
		infoPanel.BackColor = System.Drawing.SystemColors.ActiveBorder;
		infoPanel.Controls.Add(infoTextBox);
		infoPanel.Location = new System.Drawing.Point(5, 13);
		infoPanel.Margin = new System.Windows.Forms.Padding(5, 3, 5, 3);
		infoPanel.Name = "panel7";
		infoPanel.Padding = new System.Windows.Forms.Padding(1);
		infoPanel.Size = new System.Drawing.Size(459, 190);
		infoPanel.TabIndex = 148;
		tabControl.Controls.Add(settingsTabPage);
		tabControl.Controls.Add(windowsTabPage);
		tabControl.Controls.Add(advancedTabPage);
		tabControl.Controls.Add(logsTabPage);
		tabControl.ImageList = tabImageList;
		tabControl.ItemSize = new System.Drawing.Size(150, 51);
		tabControl.Location = new System.Drawing.Point(10, 12);
		tabControl.Margin = new System.Windows.Forms.Padding(5, 3, 5, 3);
		tabControl.Multiline = true;
		tabControl.Name = "tabControl1";
		tabControl.SelectedIndex = 0;
		tabControl.Size = new System.Drawing.Size(675, 297);
		tabControl.SizeMode = System.Windows.Forms.TabSizeMode.Fixed;
		tabControl.TabIndex = 149;
		settingsTabPage.BackColor = System.Drawing.SystemColors.Control;
		settingsTabPage.Controls.Add(reconnectVideoButton);
		settingsTabPage.Controls.Add(cameraLabel);
		settingsTabPage.Controls.Add(microphoneLabel);
		settingsTabPage.Controls.Add(speakerComboBox);
		settingsTabPage.Controls.Add(speakerLabel);
		settingsTabPage.Controls.Add(microphoneComboBox);
		settingsTabPage.Controls.Add(cameraComboBox);
		settingsTabPage.ImageIndex = 0;
		settingsTabPage.Location = new System.Drawing.Point(4, 55);
		settingsTabPage.Margin = new System.Windows.Forms.Padding(5, 3, 5, 3);
		settingsTabPage.Name = "tabPage1";
		settingsTabPage.Padding = new System.Windows.Forms.Padding(5, 3, 5, 3);
		settingsTabPage.Size = new System.Drawing.Size(667, 238);
		settingsTabPage.TabIndex = 0;
		settingsTabPage.Text = "        Settings";
		reconnectVideoButton.BackgroundImage = LocalizedResources.GetBitmapResource3();
		reconnectVideoButton.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Zoom;
		reconnectVideoButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
		reconnectVideoButton.ImageAlign = System.Drawing.ContentAlignment.TopCenter;
		reconnectVideoButton.Location = new System.Drawing.Point(537, 35);
		reconnectVideoButton.Margin = new System.Windows.Forms.Padding(5, 3, 5, 3);
		reconnectVideoButton.Name = "btn_RECONNECT_VIDEO";
		reconnectVideoButton.Size = new System.Drawing.Size(81, 85);
		reconnectVideoButton.TabIndex = 156;
		reconnectVideoButton.Text = "Reconnect Video";
		reconnectVideoButton.TextAlign = System.Drawing.ContentAlignment.BottomCenter;
		reconnectVideoButton.UseVisualStyleBackColor = true;
		
		reconnectVideoButton.Click += ReconnectVideoButton_Click;
		windowsTabPage.BackColor = System.Drawing.SystemColors.Control;
		windowsTabPage.Controls.Add(showControlWindowButton);
		windowsTabPage.Controls.Add(autoShowControlCheckBox);
		windowsTabPage.Controls.Add(localVideoVisibleCheckBox);
		windowsTabPage.Controls.Add(remoteVideoVisibleCheckBox);
		windowsTabPage.Controls.Add(localVideoButton);
		windowsTabPage.Controls.Add(faceWindowButton);
		windowsTabPage.Controls.Add(faceVideoVisibleCheckBox);
		windowsTabPage.Controls.Add(remoteVideoButton);
		windowsTabPage.ImageIndex = 1;
		windowsTabPage.Location = new System.Drawing.Point(4, 55);
		windowsTabPage.Name = "tabPage3";
		windowsTabPage.Size = new System.Drawing.Size(667, 238);
		windowsTabPage.TabIndex = 3;
		windowsTabPage.Text = "  Windows And Remote Control";
		showControlWindowButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
		showControlWindowButton.Location = new System.Drawing.Point(17, 28);
		showControlWindowButton.Margin = new System.Windows.Forms.Padding(5, 3, 5, 3);
		showControlWindowButton.Name = "b_AUTO_SHOW_THIS_WINDOW";
		showControlWindowButton.Size = new System.Drawing.Size(206, 29);
		showControlWindowButton.TabIndex = 149;
		showControlWindowButton.Text = "Show Control Window";
		showControlWindowButton.UseVisualStyleBackColor = true;
		
		showControlWindowButton.Click += ShowControlWindowButton_Click;
		autoShowControlCheckBox.AutoSize = true;
		autoShowControlCheckBox.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
		autoShowControlCheckBox.Location = new System.Drawing.Point(231, 31);
		autoShowControlCheckBox.Margin = new System.Windows.Forms.Padding(5, 3, 5, 3);
		autoShowControlCheckBox.Name = "cb_AUTO_SHOW_CONTROL";
		autoShowControlCheckBox.Size = new System.Drawing.Size(84, 20);
		autoShowControlCheckBox.TabIndex = 150;
		autoShowControlCheckBox.Text = "On start up";
		autoShowControlCheckBox.UseVisualStyleBackColor = true;
		
		autoShowControlCheckBox.CheckedChanged += AutoShowControlCheckBox_CheckedChanged;
		localVideoVisibleCheckBox.AutoSize = true;
		localVideoVisibleCheckBox.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
		localVideoVisibleCheckBox.Location = new System.Drawing.Point(231, 63);
		localVideoVisibleCheckBox.Margin = new System.Windows.Forms.Padding(5, 3, 5, 3);
		localVideoVisibleCheckBox.Name = "cb_AUTO_SHOW_LOCAL_VW";
		localVideoVisibleCheckBox.Size = new System.Drawing.Size(66, 20);
		localVideoVisibleCheckBox.TabIndex = 151;
		localVideoVisibleCheckBox.Text = "Visible";
		localVideoVisibleCheckBox.UseVisualStyleBackColor = true;
		
		localVideoVisibleCheckBox.CheckedChanged += LocalVideoVisibleCheckBox_CheckedChanged;
		remoteVideoVisibleCheckBox.AutoSize = true;
		remoteVideoVisibleCheckBox.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
		remoteVideoVisibleCheckBox.Location = new System.Drawing.Point(231, 96);
		remoteVideoVisibleCheckBox.Margin = new System.Windows.Forms.Padding(5, 3, 5, 3);
		remoteVideoVisibleCheckBox.Name = "cb_AUTO_SHOW_REMOTE_VW";
		remoteVideoVisibleCheckBox.Size = new System.Drawing.Size(66, 20);
		remoteVideoVisibleCheckBox.TabIndex = 152;
		remoteVideoVisibleCheckBox.Text = "Visible";
		remoteVideoVisibleCheckBox.UseVisualStyleBackColor = true;
		
		remoteVideoVisibleCheckBox.CheckedChanged += RemoteVideoVisibleCheckBox_CheckedChanged;
		localVideoButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
		localVideoButton.Location = new System.Drawing.Point(17, 59);
		localVideoButton.Margin = new System.Windows.Forms.Padding(5, 3, 5, 3);
		localVideoButton.Name = "btn_SHOW_LOCAL_VW";
		localVideoButton.Size = new System.Drawing.Size(206, 29);
		localVideoButton.TabIndex = 151;
		localVideoButton.Text = "Local Video Window";
		localVideoButton.UseVisualStyleBackColor = true;
		
		localVideoButton.Click += LocalVideoButton_Click;
		faceWindowButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
		faceWindowButton.Location = new System.Drawing.Point(17, 123);
		faceWindowButton.Margin = new System.Windows.Forms.Padding(5, 3, 5, 3);
		faceWindowButton.Name = "btn_SHOW_FACE_VW";
		faceWindowButton.Size = new System.Drawing.Size(206, 29);
		faceWindowButton.TabIndex = 154;
		faceWindowButton.Text = "Face Recognition Window";
		faceWindowButton.UseVisualStyleBackColor = true;
		
		faceWindowButton.Click += FaceWindowButton_Click;
		faceVideoVisibleCheckBox.AutoSize = true;
		faceVideoVisibleCheckBox.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
		faceVideoVisibleCheckBox.Location = new System.Drawing.Point(231, 127);
		faceVideoVisibleCheckBox.Margin = new System.Windows.Forms.Padding(5, 3, 5, 3);
		faceVideoVisibleCheckBox.Name = "cb_AUTO_SHOW_FACE_W_VW";
		faceVideoVisibleCheckBox.Size = new System.Drawing.Size(66, 20);
		faceVideoVisibleCheckBox.TabIndex = 153;
		faceVideoVisibleCheckBox.Text = "Visible";
		faceVideoVisibleCheckBox.UseVisualStyleBackColor = true;
		
		faceVideoVisibleCheckBox.CheckedChanged += FaceVideoVisibleCheckBox_CheckedChanged;
		remoteVideoButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
		remoteVideoButton.Location = new System.Drawing.Point(17, 92);
		remoteVideoButton.Margin = new System.Windows.Forms.Padding(5, 3, 5, 3);
		remoteVideoButton.Name = "btn_SHOW_REMOTE_VW";
		remoteVideoButton.Size = new System.Drawing.Size(206, 29);
		remoteVideoButton.TabIndex = 152;
		remoteVideoButton.Text = "Remote Video Window";
		remoteVideoButton.UseVisualStyleBackColor = true;
		
		remoteVideoButton.Click += RemoteVideoButton_Click;
		advancedTabPage.BackColor = System.Drawing.SystemColors.Control;
		advancedTabPage.Controls.Add(generalGroupBox);
		advancedTabPage.Controls.Add(micSettingsGroupBox);
		advancedTabPage.ImageIndex = 2;
		advancedTabPage.Location = new System.Drawing.Point(4, 55);
		advancedTabPage.Margin = new System.Windows.Forms.Padding(5, 3, 5, 3);
		advancedTabPage.Name = "tabPage2";
		advancedTabPage.Padding = new System.Windows.Forms.Padding(5, 3, 5, 3);
		advancedTabPage.Size = new System.Drawing.Size(667, 238);
		advancedTabPage.TabIndex = 1;
		advancedTabPage.Text = "        Advanced";
		generalGroupBox.Controls.Add(manualUpdateButton);
		generalGroupBox.Controls.Add(languageLabel);
		generalGroupBox.Controls.Add(languageComboBox);
		generalGroupBox.Controls.Add(totalResetButton);
		generalGroupBox.Controls.Add(topMostCheckBox);
		generalGroupBox.Controls.Add(reconnectAudioButton);
		generalGroupBox.Controls.Add(manageSoundButton);
		generalGroupBox.Location = new System.Drawing.Point(8, 19);
		generalGroupBox.Name = "gb_GENERAL";
		generalGroupBox.Size = new System.Drawing.Size(314, 213);
		generalGroupBox.TabIndex = 1;
		generalGroupBox.TabStop = false;
		generalGroupBox.Text = "General Settings";
		manualUpdateButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
		manualUpdateButton.Location = new System.Drawing.Point(8, 175);
		manualUpdateButton.Margin = new System.Windows.Forms.Padding(5, 3, 5, 3);
		manualUpdateButton.Name = "btn_MANUAL_UPDATE";
		manualUpdateButton.Size = new System.Drawing.Size(300, 30);
		manualUpdateButton.TabIndex = 159;
		manualUpdateButton.Text = "Manual Update";
		manualUpdateButton.UseVisualStyleBackColor = true;
		
		manualUpdateButton.Click += ManualUpdateButton_Click;
		languageLabel.AutoSize = true;
		languageLabel.Location = new System.Drawing.Point(6, 32);
		languageLabel.Name = "label1";
		languageLabel.Size = new System.Drawing.Size(113, 16);
		languageLabel.TabIndex = 160;
		languageLabel.Text = "Language Selection :";
		
		languageComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
		languageComboBox.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
		languageComboBox.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
		languageComboBox.FormattingEnabled = true;
		languageComboBox.Location = new System.Drawing.Point(127, 31);
		languageComboBox.Margin = new System.Windows.Forms.Padding(5, 3, 5, 3);
		languageComboBox.Name = "cmb_LANGUAGE";
		languageComboBox.Size = new System.Drawing.Size(179, 21);
		languageComboBox.TabIndex = 159;
		
		languageComboBox.SelectedIndexChanged += LanguageComboBox_SelectedIndexChanged;
		logsTabPage.BackColor = System.Drawing.SystemColors.Control;
		logsTabPage.Controls.Add(logoPictureBox);
		logsTabPage.Controls.Add(infoPanel);
		logsTabPage.ImageIndex = 3;
		logsTabPage.Location = new System.Drawing.Point(4, 55);
		logsTabPage.Name = "tabPage4";
		logsTabPage.Size = new System.Drawing.Size(667, 238);
		logsTabPage.TabIndex = 2;
		logsTabPage.Text = "       Logs";
		logoPictureBox.BackColor = System.Drawing.Color.White;
		logoPictureBox.BackgroundImage = LocalizedResources.GetBitmapResource4();
		logoPictureBox.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Zoom;
		logoPictureBox.Location = new System.Drawing.Point(471, 13);
		logoPictureBox.Margin = new System.Windows.Forms.Padding(2);
		logoPictureBox.Name = "pictureBox1";
		logoPictureBox.Size = new System.Drawing.Size(182, 190);
		logoPictureBox.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
		logoPictureBox.TabIndex = 4;
		logoPictureBox.TabStop = false;
		// The four tab images are not in the tree: blank placeholders.
		tabImageList.Images.AddRange(new Image[] { new Bitmap(16, 16), new Bitmap(16, 16), new Bitmap(16, 16), new Bitmap(16, 16) });
		tabImageList.TransparentColor = System.Drawing.Color.Transparent;
		tabImageList.Images.SetKeyName(0, "");
		tabImageList.Images.SetKeyName(1, "");
		tabImageList.Images.SetKeyName(2, "");
		tabImageList.Images.SetKeyName(3, "");
		AutoScaleDimensions = new System.Drawing.SizeF(8f, 16f);
		AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
		base.ClientSize = new System.Drawing.Size(694, 315);
		Controls.Add(tabControl);
		Controls.Add(resolutionGroupBox);
		Controls.Add(advancedGroupBox);
		Controls.Add(serverGroupBox);
		Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
		Margin = new System.Windows.Forms.Padding(5, 3, 5, 3);
		MaximizeBox = false;
		MaximumSize = new System.Drawing.Size(710, 1200);
		MinimizeBox = false;
		MinimumSize = new System.Drawing.Size(710, 334);
		Name = "HomeForm";
		StartPosition = System.Windows.Forms.FormStartPosition.Manual;
		Text = "Easy!Conf! Connect - LAN Mode";
		FormClosing += MediaSettingsForm_FormClosing;
		serverGroupBox.ResumeLayout(false);
		serverGroupBox.PerformLayout();
		((System.ComponentModel.ISupportInitialize)serverPortNumeric).EndInit();
		advancedGroupBox.ResumeLayout(false);
		micSettingsGroupBox.ResumeLayout(false);
		micSettingsGroupBox.PerformLayout();
		resolutionGroupBox.ResumeLayout(false);
		resolutionGroupBox.PerformLayout();
		infoPanel.ResumeLayout(false);
		tabControl.ResumeLayout(false);
		settingsTabPage.ResumeLayout(false);
		settingsTabPage.PerformLayout();
		windowsTabPage.ResumeLayout(false);
		windowsTabPage.PerformLayout();
		advancedTabPage.ResumeLayout(false);
		generalGroupBox.ResumeLayout(false);
		generalGroupBox.PerformLayout();
		logsTabPage.ResumeLayout(false);
		((System.ComponentModel.ISupportInitialize)logoPictureBox).EndInit();
		ResumeLayout(false);
	}

	/// <summary>
	/// A parameterless wrapper used as the Task.Run target in ReconnectVideoButton_Click.
	/// </summary>
	private void ReloadAudioDevices()
	{
		LoadAudioDevices();
	}
}
