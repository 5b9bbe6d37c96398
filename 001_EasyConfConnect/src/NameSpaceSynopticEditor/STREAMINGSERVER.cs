/*
 * Holds one editor icon's settings and draws its screen rectangle. ClassIconObject keeps layout,
 * label and per-control settings, which are serialized to XML through the XmlElement names. It
 * lazily builds and caches a label font under a lock shared by every instance, and raises
 * ActiveActionChanged when the slider or dropdown action changes. ClassIconObjectPair wraps one
 * ClassIconObject with rendering state such as text metrics, a pinned text image buffer and button
 * states. Disposing either object releases the graphics resources it owns.
 */
using System;
using System.Collections.Concurrent;
using System.Runtime.InteropServices;
using System.Threading;
using System.Xml.Serialization;

namespace NameSpaceSynopticEditor
{
	[Serializable]
	public class ClassIconObject : GalmeTo.ClassIconObjectBase
	{
		/// <summary>
		/// Raised only by OnActiveActionChanged, which the SliderbarAction and DropdownMenuAction
		/// setters call when their value actually changes.
		/// </summary>
		internal event Action ActiveActionChanged;
		/// <summary>
		/// Static, so one lock guards _IgnoreLabelFont for all instances: the getter's lazy
		/// creation and Dispose's release take turns across every icon.
		/// </summary>
		static System.Threading.ReaderWriterLockSlim FontLockerSlim = new System.Threading.ReaderWriterLockSlim();
		public Guid PinnedId = Guid.Empty;
		public bool ColorsSetGenericColors = false;
		public bool HasBackgroundColor = true;
		/// <summary>
		/// Backing field for IgnoreLabelFont; stays null until the getter first runs.
		/// </summary>
		private System.Drawing.Font _IgnoreLabelFont = null;
		public bool TextIsEditable2 = true;
		internal int MaxLinesOnScreen = 0;
		public NameSpaceMeetingPresenter.EnumVariousType various = NameSpaceMeetingPresenter.EnumVariousType.None;
		public NameSpaceMeetingPresenter.EnumVolumeType volumeType = NameSpaceMeetingPresenter.EnumVolumeType.NoVolume;
		public string language = "select language";
		private NameSpaceMeetingPresenter.EnumSliderbarAction _sliderbarAction = NameSpaceMeetingPresenter.EnumSliderbarAction.HorizontalSlider;
		private NameSpaceMeetingPresenter.EnumDropdownMenuAction _dropdownMenuAction = NameSpaceMeetingPresenter.EnumDropdownMenuAction.HorizontalDropdown;
		[XmlElement("speechtimeSettings")]
		public SpeechtimeSettings speechTimeSettings = null;
		[XmlElement("userLoginSettings")]
		public UserLoginSettings userLoginSettings = null;
		[XmlElement("voteMikeRightsSettings2")]
		public VoteMikeRightsSettings voteMikeRightsSettings = null;
		[XmlElement("cameraSeatsListSettings")]
		public CameraSeatsListSettings cameraSeatsListSettings = null;
		[XmlElement("ToggleCurrentSeatMicSettings")]
		public ToggleCurrentSeatMicSettings ToggleCurrentSeatMicSettings 
		{
			get { return ___ToggleCurrentSeatMicSettings; }
			set { ___ToggleCurrentSeatMicSettings = value; }
		}
		[XmlElement("mtngAgendaVoteListSettings")]
		public MtngAgendaVoteListSettings mtngAgendaVoteListSettings = null;
		[XmlElement("groupResultsListSettings")]
		public GroupResultsListSettings groupResultsListSettings = null;
		[XmlElement("individualResultsListSettings")]
		public IndividualResultsListSettings individualResultsListSettings = null;
		[XmlElement("PieChartControlSettings")]
		public PieChartControlSettings PieChartControlSettings
		{
			get { return ___PieChartControlSettings; }
			set { ___PieChartControlSettings = value; }
		}
		[XmlElement("ParticipantInvitationListSettings")]
		public ConnectParticipantInvitationListSettings ParticipantInvitationListSettings = null;
		[XmlElement("ConnectAllAudioControlSettings")]
		public ConnectAllAudioControlSettings ConnectAllAudioControlSettings
		{
			get { return ___ConnectAllAudioControlSettings; }
			set { ___ConnectAllAudioControlSettings = value; }
		}
		[XmlElement("ChatSettings")]
		public GalmeTo.ApiChatSettings ChatSettings = null;
		public ClassIconObject()
		{
			this.ReplaceIconDelegate = true;
		}
		/// <summary>
		/// Copies the base object's layout, label, template, identity and image fields one by one;
		/// the settings fields declared here are not copied and keep their null defaults.
		/// ReplaceIconDelegate comes from b here, while the parameterless constructor sets it to
		/// true.
		/// </summary>
		public ClassIconObject(GalmeTo.ClassIconObjectBase b)
		{
			this.PositionX = b.PositionX;
			this.PositionY = b.PositionY;
			this.Width = b.Width;
			this.Height = b.Height;
			this.IconAngle = b.IconAngle;
			this.LabelX = b.LabelX;
			this.LabelY = b.LabelY;
			this.CustomText = b.CustomText;
			this.LabelColor = b.LabelColor;
			this.LabelFontName = b.LabelFontName;
			this.LabelFontStyle = b.LabelFontStyle;
			this.LabelFontSize = b.LabelFontSize;
			this.LabelFontAngle = b.LabelFontAngle;
			this.LabelFontGlow = b.LabelFontGlow;
			this.ReplaceIconGroup = b.ReplaceIconGroup;
			this.ReplaceIconDelegate = b.ReplaceIconDelegate;
			this.TemplateCurrentControl = b.TemplateCurrentControl;
			this.TemplateAllControl = b.TemplateAllControl;
			this.TemplateOpenAppOnDevices = b.TemplateOpenAppOnDevices;
			this.guid = b.guid;
			this.TemplateID = b.TemplateID;
			this.UniqueIdentifier = b.UniqueIdentifier;
			this.ShowName = b.ShowName;
			this.ReplaceSeatName = b.ReplaceSeatName;
			this.Name = b.Name;
			this.Tag = b.Tag;
			this.TagUid = b.TagUid;
			this.TagLanguage = b.TagLanguage;
			this.TagVisibility = b.TagVisibility;
			this.TagGroup = b.TagGroup;
			this.Fill = b.Fill;
			this.ClickRemovesDelegate = b.ClickRemovesDelegate;
			this.defaultButtonState = b.defaultButtonState;
			this.defaultButtonEnabledState = b.defaultButtonEnabledState;
			this.IconImage = b.IconImage;
			this.IconImageHash = b.IconImageHash;
			this.IconActiveImage = b.IconActiveImage;
			this.IconActiveImageHash = b.IconActiveImageHash;
			this.TextAllignment = b.TextAllignment;
			this.type = b.type;
			this.Action = b.Action;
			this.Value = b.Value;
			this.ActiveLabelFontName = b.ActiveLabelFontName;
			this.ActiveLabelFontStyle = b.ActiveLabelFontStyle;
			this.ActiveLabelFontSize = b.ActiveLabelFontSize;
			this.ActiveLabelFontGlow = b.ActiveLabelFontGlow;
			this.ActiveLabelColor = b.ActiveLabelColor;
			this.UseActiveFont = b.UseActiveFont;
			this.MaxLabelWidth = b.MaxLabelWidth;
			this.UseMaxLabelWidth = b.UseMaxLabelWidth;
			this.CrunchTxt = b.CrunchTxt;
			this.Anchors = b.Anchors;
		}
		/// <summary>
		/// Clears the image references, then disposes the cached font under the write lock so no
		/// reader is handed a font mid-dispose. It then disposes each vote brush and nulls both
		/// brush collections.
		/// </summary>
		public override void Dispose()
		{
			this.IconImage = null;
			this.IconActiveImage = null;
			FontLockerSlim.EnterWriteLock();
			try 
			{
				// Exceptions from disposing the font are swallowed by the empty catch, and the
				// finally still releases the write lock.
				if (_IgnoreLabelFont != null) { _IgnoreLabelFont.Dispose(); }
			}
			catch {}
			finally { FontLockerSlim.ExitWriteLock(); }
			if (this.groupResultsListSettings != null)
			{
				if (this.groupResultsListSettings.VoteIconColorsMultiBrush != null)
				{
					foreach (var s in this.groupResultsListSettings.VoteIconColorsMultiBrush)
					{
						s.Dispose();
					}
				}
				this.groupResultsListSettings.VoteIconColorsMultiBrush = null;
				if (this.groupResultsListSettings.VoteIconColorsParliamentBrush != null)
				{
					foreach (var s in this.groupResultsListSettings.VoteIconColorsParliamentBrush)
					{
						s.Dispose();
					}
				}
				this.groupResultsListSettings.VoteIconColorsParliamentBrush = null;
			}
		}
		private ToggleCurrentSeatMicSettings ___ToggleCurrentSeatMicSettings = null;
		private PieChartControlSettings ___PieChartControlSettings = null;
		private ConnectAllAudioControlSettings ___ConnectAllAudioControlSettings = null;
		/// <summary>
		/// Kept out of XML so only the font name, style and size fields are serialized.
		/// </summary>
		[XmlIgnore()]
		internal System.Drawing.Font IgnoreLabelFont
		{
			// Double-checked locking: a cheap read lock returns an existing font, and only a miss
			// takes the exclusive write lock to build one.
			get
			{
				FontLockerSlim.EnterReadLock();
				try
				{
					if (_IgnoreLabelFont != null) { return _IgnoreLabelFont; }
				}
				finally { FontLockerSlim.ExitReadLock(); }
				FontLockerSlim.EnterWriteLock();
				try
				{
					//other thread checking while obtaining exclusive lock
					if (_IgnoreLabelFont != null) { return _IgnoreLabelFont; }
					try
					{
						// LabelFontStyle is parsed as a FontStyle name. If parsing or the styled
						// constructor throws, the catch builds the font from name and size only.
						System.Drawing.FontStyle ft = (System.Drawing.FontStyle)Enum.Parse(typeof(System.Drawing.FontStyle), this.LabelFontStyle);
						_IgnoreLabelFont = new System.Drawing.Font(this.LabelFontName, this.LabelFontSize, ft);
					}
					catch { _IgnoreLabelFont = new System.Drawing.Font(this.LabelFontName, this.LabelFontSize); }
				}
				catch { }
				finally { FontLockerSlim.ExitWriteLock(); }
				return _IgnoreLabelFont;
			}
		}

		public NameSpaceMeetingPresenter.EnumSliderbarAction SliderbarAction
		{
			get { return _sliderbarAction; }
			set
			{
				if (_sliderbarAction != value)
				{
					_sliderbarAction = value;
					this.OnActiveActionChanged();
				}
			}
		}
		public NameSpaceMeetingPresenter.EnumDropdownMenuAction DropdownMenuAction
		{
			get { return _dropdownMenuAction; }
			set
			{
				if (_dropdownMenuAction != value)
				{
					_dropdownMenuAction = value;
					this.OnActiveActionChanged();
				}
			}
		}
		internal void OnActiveActionChanged()
		{
			// The handler is copied to a local first, so a subscriber removed between the null
			// check and the call cannot leave a null delegate to invoke.
			var handler = ActiveActionChanged;
			if (handler != null) { handler(); }
		}
		/// <summary>
		/// Returns the stored position and size unchanged, with no anchoring applied.
		/// </summary>
		internal System.Drawing.Rectangle GetRectangle()
		{
			return new System.Drawing.Rectangle(this.PositionX, this.PositionY, this.Width, this.Height);
		}
		/// <summary>
		/// Adjusts the stored rectangle for a render area that differs from the template size. On
		/// each axis, the Horizontal or Vertical flag turns anchoring on. With Left or Top also
		/// set, the near edge stays fixed and the size grows by the difference. Otherwise the
		/// object keeps its size and moves by the difference.
		/// </summary>
		internal System.Drawing.Rectangle GetRectangle(int templateWidth, int templateHeight, System.Drawing.Size renderSize)
		{
			var x = 0; var y = 0; var w = 0; var h = 0;
			// Example: Horizontal with Left, PositionX 10, Width 100, template 800, render 1000
			// gives x 10 and w 300. Horizontal without Left gives x 210 and w 100. With no
			// Horizontal flag, x stays 10 and w stays 100.
			if (((int)this.Anchors & (int)GalmeTo.EnumAnchor.Horizontal) > 0)
			{
				if (((int)this.Anchors & (int)GalmeTo.EnumAnchor.Left) > 0)
				{
					x = this.PositionX;
					w = this.Width + renderSize.Width - templateWidth;
				}
				else
				{
					x = this.PositionX + renderSize.Width - templateWidth;
					w = this.Width;
				}
			}
			else
			{
				x = this.PositionX;
				w = this.Width;
			}
			// Same rules as the horizontal case, using Top, templateHeight and renderSize.Height.
			if (((int)this.Anchors & (int)GalmeTo.EnumAnchor.Vertical) > 0)
			{
				if (((int)this.Anchors & (int)GalmeTo.EnumAnchor.Top) > 0)
				{
					y = this.PositionY;
					h = this.Height + renderSize.Height - templateHeight;
				}
				else
				{
					y = this.PositionY + renderSize.Height - templateHeight;
					h = this.Height;
				}
			}
			else
			{
				y = this.PositionY;
				h = this.Height;
			}
			return new System.Drawing.Rectangle(x, y, w, h);
		}
	}
	/// <summary>
	/// Rendering state paired with one ClassIconObject. It holds text layout results, the
	/// written-text image and its pinned buffer, and button states.
	/// </summary>
	[Serializable]
	public class ClassIconObjectPair
	{
		internal ClassIconObject iconobject = null;

		/// <summary>
		/// Reference to another pair, separate from the PinnedId Guid stored on the icon object.
		/// </summary>
		internal ClassIconObjectPair PinnedObject = null;
		internal int LastWrittenFontRealWidth = 0;
		internal bool IsWrappedText = false;
		internal bool FontIsActive = false;
		internal int Yoffset = 0;
		internal string LastWrittenFontText = string.Empty;
		/// <summary>
		/// Handle for WrittenTextImage. Dispose frees it only when IsAllocated is true, because
		/// freeing an unallocated GCHandle throws.
		/// </summary>
		internal System.Runtime.InteropServices.GCHandle WrittenTextImageHandle;
		internal bool StartLineUpdated = false;
		internal int TotalLines = 0;
		internal bool RunOnce = false;
		internal	byte[] WrittenTextImage = null;
		internal	System.Drawing.Bitmap WrittenTextImageBitmap = null;

		internal bool ActiveOnce = false;
		internal GalmeTo.EnumControlButtonActiveState ActiveButtonState = GalmeTo.EnumControlButtonActiveState.DefaultDefined;
		internal GalmeTo.EnumControlButtonEnabledState EnabledState = GalmeTo.EnumControlButtonEnabledState.Enabled;
        internal string ActiveName = string.Empty;

		internal int AmountInList = 0;
		internal bool UserAtSecondStep = false;
		internal string UserAtSecondStepGroupName = string.Empty;
		/// <summary>
		/// Protected, so code outside the class hierarchy creates pairs through
		/// CreateFromIconObject.
		/// </summary>
		protected ClassIconObjectPair(ClassIconObject iconobject)
		{
			this.iconobject = iconobject;
		}
		/// <summary>
		/// Cleanup runs only when a bitmap exists. The bitmap is disposed first, then the handle is
		/// freed, then both references are cleared.
		/// </summary>
		public virtual void Dispose()
		{
			if (this.WrittenTextImageBitmap != null)
			{
				this.WrittenTextImageBitmap.Dispose();
				if (this.WrittenTextImageHandle.IsAllocated) { this.WrittenTextImageHandle.Free(); }
				this.WrittenTextImage = null;
				this.WrittenTextImageBitmap = null;
			}
		}
		public override string ToString()
		{
			return this.iconobject.type.ToString();
		}
		/// <summary>
		/// Clickable needs both conditions: the active state is anything except Unavailable, and
		/// the enabled state is exactly Enabled.
		/// </summary>
		public bool IsClickable()
		{
			return (this.ActiveButtonState != GalmeTo.EnumControlButtonActiveState.Unavailable && this.EnabledState == GalmeTo.EnumControlButtonEnabledState.Enabled);
		}
		/// <summary>
		/// Wraps the given icon object without copying it, so the pair and any other holder share
		/// the same ClassIconObject.
		/// </summary>
		public static ClassIconObjectPair CreateFromIconObject(ClassIconObject iconObject)
		{
			var s = new ClassIconObjectPair(iconObject);
			return s;
		}
	}
}
