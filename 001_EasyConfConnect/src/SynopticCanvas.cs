/*
 * Renders a synoptic layout into three bitmaps and routes pointer input to the controls placed on
 * it. A static background holds the fill colour, the background image and the static icons. The
 * layered pass copies that background onto the main bitmap and then draws the control pairs,
 * splitting them between the main bitmap and a transparent overlay. Both bitmaps then go to the
 * registered rendered handlers. Mouse and drag input arrives as fractions of the render size and
 * is scaled to pixels. The hit test records the last hit control as the selection, which later
 * drag calls act on. Drawing and bitmap changes serialise on one lock shared by every instance.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using BlazorWebChat.Shared.ClientApi;
using EasyConfConnectLibV2.Net.Models.Api;
using GlobalSharedDataLib.GalmeTo.Models;
using GlobalSharedDataLib.GalmeTo.Models.Enums;
using GalmeTo;
using Newtonsoft.Json;
using EasyConfConnect;
using NameSpaceSynopticEditor;

internal sealed partial class SynopticCanvas : IDisposable {
	/// <summary>
	/// Layout being shown; many methods do nothing or fall back to defaults while it is null.
	/// </summary>
	private NameSpaceSynopticEditor.ClassTemplateLayout currentLayout;

	/// <summary>
	/// Only used to supply a background image hash when the current layout has none or does not use
	/// one.
	/// </summary>
	private NameSpaceSynopticEditor.ClassTemplateLayout fallbackLayout;

	/// <summary>
	/// Receives clicks, drags and scrolls for pairs that are not IconObjectBase.
	/// </summary>
	private IMouseEventListener interactionHandler;

	private IClassIconObjectPainter iconRenderer;

	/// <summary>
	/// Owned by this canvas and replaced on every Resize, so handlers must not keep these bitmaps
	/// after the next resize or Dispose.
	/// </summary>
	private Bitmap mainImage;
	private Bitmap backgroundImage;
	private Bitmap overlayImage;

	/// <summary>
	/// Invoked after each layered pass with the main and overlay bitmaps.
	/// </summary>
	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private Action<Bitmap, Bitmap> renderedHandler;

	/// <summary>
	/// Shared by all instances and only used for the resize console message.
	/// </summary>
	private static int imageGeneratedCount;

	/// <summary>
	/// Built by BuildIconPairs; list order decides which pairs land in the main bitmap or the
	/// overlay, and which one wins a hit test.
	/// </summary>
	private List<NameSpaceSynopticEditor.ClassIconObjectPair> iconPairs = new List<NameSpaceSynopticEditor.ClassIconObjectPair>();

	private readonly NameSpaceSynopticEditor.GenericColorSettings defaultColorSettings = new NameSpaceSynopticEditor.GenericColorSettings();

	internal Size canvasSize = new Size(0, 0);

	private DateTime lastRefreshError = DateTime.MinValue;

	/// <summary>
	/// Set by every FindObjectAt call, including to null on a miss; HandleDragRegion acts on it.
	/// </summary>
	private NameSpaceSynopticEditor.ClassIconObjectPair selectedPair = null;

	private readonly int threshold = 100;

	public SynopticCanvas() {
	}

	/// <summary>
	/// Static, so all canvases serialise on one monitor; the lock is re-entrant, which lets locked
	/// methods call each other.
	/// </summary>
	private static object syncRoot = new object();

	/// <summary>
	/// Shared across instances and replaced whenever a participant list view reports a selection.
	/// </summary>
	internal static Participant currentParticipant = new Participant();

	/// <summary>
	/// Lock-free subscribe: the combined delegate is only stored if the field still holds the value
	/// read, otherwise the loop retries with the newer value so no concurrent add or remove is
	/// lost.
	/// </summary>
	internal void AddRendered(Action<Bitmap, Bitmap> handler) {
		Action<Bitmap, Bitmap> current = this.renderedHandler;
		Action<Bitmap, Bitmap> original;
		do {
			original = current;
			Action<Bitmap, Bitmap> combined = (Action<Bitmap, Bitmap>)Delegate.Combine(original, handler);
			current = Interlocked.CompareExchange(ref this.renderedHandler, combined, original);
		} while (current != original);
	}

	/// <summary>
	/// Same compare-and-swap retry as AddRendered; removing a handler that was never added leaves
	/// the delegate unchanged.
	/// </summary>
	internal void RemoveRendered(Action<Bitmap, Bitmap> handler) {
		Action<Bitmap, Bitmap> current = this.renderedHandler;
		Action<Bitmap, Bitmap> original;
		do {
			original = current;
			Action<Bitmap, Bitmap> remaining = (Action<Bitmap, Bitmap>)Delegate.Remove(original, handler);
			current = Interlocked.CompareExchange(ref this.renderedHandler, remaining, original);
		} while (current != original);
	}

	/// <summary>
	/// Returns the layout's colour settings, or the canvas's own default instance when there is no
	/// layout or the layout has none.
	/// </summary>
	public GenericColorSettings GetColorSettings() {
		GenericColorSettings genericColorSettings = this.currentLayout?.genericColorSettings;
		GenericColorSettings result;
		if (genericColorSettings == null) {
			result = this.defaultColorSettings;
		} else {
			result = genericColorSettings;
		}
		return result;
	}

	/// <summary>
	/// Packs the arguments into a RenderRequest and runs its Run method on the thread pool, so this
	/// returns before any rendering work happens.
	/// </summary>
	internal void BeginRender(ClassTemplateLayout layout, IMouseEventListener handler, IClassIconObjectPainter renderer) {
		RenderRequest request = new RenderRequest();
		request.owner = this;
		request.layout = layout;
		request.handler = handler;
		request.renderer = renderer;
		Task.Run(new Action(request.Run));
	}

	/// <summary>
	/// The old bitmaps are freed first. A zero width or height makes the Bitmap constructor
	/// throw.
	/// </summary>
	internal void Resize(Size size) {
		lock (SynopticCanvas.syncRoot) {
			this.DisposeImages();
			this.mainImage = new Bitmap(size.Width, size.Height);
			this.overlayImage = new Bitmap(size.Width, size.Height);
			this.backgroundImage = new Bitmap(size.Width, size.Height);
			// The background must be rebuilt before RedrawVisuals, because that pass copies the
			// background bitmap into the main one.
			this.UpdateBackgroundImage();
			this.RedrawVisuals();
			Console.WriteLine("TemplateContainer__MainImageGenerated:" + SynopticCanvas.imageGeneratedCount++);
		}
	}

	/// <summary>
	/// start and end are fractions of the render size. For example, 0.25 on a width of 1920
	/// gives 480, and the result is truncated toward zero.
	/// </summary>
	internal void HandleDragRegion(PointF start, PointF end) {
		if (this.currentLayout != null) {
			Size size = TemplateHandler.Instance.RenderSize;
			Point startPoint = new Point((int)(start.X * size.Width), (int)(start.Y * size.Height));
			Point endPoint = new Point((int)(end.X * size.Width), (int)(end.Y * size.Height));
			// Only a pair chosen by an earlier FindObjectAt is affected; with no selection the
			// drag is ignored.
			if (this.selectedPair != null) {
				IconObjectBase iconObject = this.selectedPair as IconObjectBase;
				if (iconObject != null) {
					iconObject.SetCorners(startPoint, endPoint);
				} else {
					this.interactionHandler.ControlDragged(this.selectedPair, startPoint, endPoint);
				}
			}
		}
	}

	/// <summary>
	/// Each bitmap is nulled after disposal, so RedrawVisuals sees null and returns instead of
	/// drawing on a freed image.
	/// </summary>
	private void DisposeImages() {
		lock (SynopticCanvas.syncRoot) {
			if (this.overlayImage != null) {
				this.overlayImage.Dispose();
				this.overlayImage = null;
			}
			if (this.mainImage != null) {
				this.mainImage.Dispose();
				this.mainImage = null;
			}
			if (this.backgroundImage != null) {
				this.backgroundImage.Dispose();
				this.backgroundImage = null;
			}
		}
	}

	internal bool CanGrow() {
		if (this.currentLayout != null) {
			return this.currentLayout.AllowGrow;
		}
		return false;
	}

	/// <summary>
	/// Without a layout a default of 1920 by 1080 is reported.
	/// </summary>
	internal Size GetLayoutSize() {
		if (this.currentLayout != null) {
			return new Size(this.currentLayout.Width, this.currentLayout.Height);
		}
		return new Size(1920, 1080);
	}

	private void UpdateBackgroundImage() {
		if (this.currentLayout == null) {
			Console.WriteLine("TemplateContainer - UpdateMoreStaticBackgroundImages - LoadedLayoutTemplate Is null!!");
			return;
		}
		lock (SynopticCanvas.syncRoot) {
			// The clear colour comes from the layout's ARGB integer unless the layout asks for a
			// transparent background.
			using (Graphics graphics = Graphics.FromImage(this.backgroundImage)) {
				if (this.currentLayout.BackGroundIsTransparent) {
					graphics.Clear(Color.Transparent);
				} else {
					graphics.Clear(Color.FromArgb(this.currentLayout.BackgroundColor));
				}
				byte[] imageHash = this.currentLayout.ImageBackGroundHash;
				// If the layout has no hash or has image backgrounds turned off, the fallback
				// layout's hash is used. When neither has one, only the clear colour remains.
				if (imageHash == null || !this.currentLayout.UseImagebackground) {
					imageHash = this.fallbackLayout?.ImageBackGroundHash;
				}
				if (imageHash != null) {
					// A failing image load or draw is swallowed, leaving the cleared colour in
					// place; the image is stretched over the whole visible clip.
					try {
						Image image2 = TextRenderer.LoadImage(imageHash);
						if (image2 != null) {
							graphics.DrawImage(image2, graphics.VisibleClipBounds);
						}
					} catch {
					}
				}
				this.DrawStaticIcons(graphics, this.currentLayout.IconObjects);
			}
		}
	}

	private void DrawStaticIcons(Graphics graphics, List<ClassIconObject> iconObjects) {
		lock (SynopticCanvas.syncRoot) {
			Size size = TemplateHandler.Instance.RenderSize;
			foreach (ClassIconObject classIconObject in iconObjects) {
				// Objects tagged "bartenders only" are drawn only when the live stream channel
				// shows manage buttons.
				if (classIconObject.TagVisibility.Contains("bartenders only") && !FormEasyConfConnect.MainLiveAudioVideoStream.StreamChannel.ShowManageButtons) {
					continue;
				}
				switch ((int)classIconObject.type) {
				case (int)EnumDragDropType.Rectangle:
				{
					// Rectangle outline: LabelColor gives the pen colour and LabelFontSize is
					// reused as the pen width.
					Pen pen = new Pen(Color.FromArgb(classIconObject.LabelColor), classIconObject.LabelFontSize);
					try {
						graphics.DrawRectangle(pen, classIconObject.GetRectangle(this.currentLayout.Width, this.currentLayout.Height, size));
					} finally {
						if (pen != null) {
							((IDisposable)pen).Dispose();
						}
					}
					break;
				}
				case 3:
					// The image is only attempted when the hash is longer than 10 bytes; load
					// errors skip the icon silently.
					if (classIconObject.IconImageHash != null && classIconObject.IconImageHash.Length > 10) {
						try {
							Image image;
							if ((image = TextRenderer.LoadImage(classIconObject.IconImageHash)) != null) {
								graphics.DrawImage(image, classIconObject.GetRectangle(this.currentLayout.Width, this.currentLayout.Height, size));
							}
						} catch {
						}
					}
					break;
				case (int)EnumDragDropType.VideoWindow:
				case (int)EnumDragDropType.VideoChannelsWindow:
				case (int)EnumDragDropType.SelectedVideoWindow:
				{
					// Video areas get a translucent black fill with alpha 60 of 255; the
					// compositing mode is saved and restored around the fill.
					SolidBrush solidBrush = new SolidBrush(Color.FromArgb(60, 0, 0, 0));
					try {
						CompositingMode compositingMode = graphics.CompositingMode;
						graphics.FillRectangle(solidBrush, classIconObject.GetRectangle(this.currentLayout.Width, this.currentLayout.Height, size));
						graphics.CompositingMode = compositingMode;
					} finally {
						if (solidBrush != null) {
							((IDisposable)solidBrush).Dispose();
						}
					}
					break;
				}
				}
			}
		}
	}

	private void RedrawVisuals() {
		lock (SynopticCanvas.syncRoot) {
			try {
				int i = 0;
				// Returns quietly until Resize has created the bitmaps and a painter is set.
				if (this.mainImage == null || this.overlayImage == null || this.iconRenderer == null) {
					return;
				}
				this.iconRenderer.StartDrawing();
				using (Graphics graphics = Graphics.FromImage(this.mainImage)) {
					graphics.Clear(Color.Transparent);
					if (this.backgroundImage != null) {
						graphics.DrawImageUnscaled(this.backgroundImage, 0, 0);
					}
					// Pairs up to and including the first VideoWindow or VideoWindowWebcam go onto
					// the main bitmap. For example, with A, Video, B, C the loop ends with i = 2,
					// so A and Video land on main and B and C on the overlay. With no video pair,
					// i equals the count and the overlay stays empty.
					foreach (ClassIconObjectPair classIconObjectPair in this.iconPairs) {
						i++;
						// A failing pair is skipped so the rest still draw.
						try {
							this.iconRenderer.DrawIconObject(graphics, classIconObjectPair);
						} catch {
						}
						int type = (int)classIconObjectPair.iconobject.type;
						if (type == (int)EnumDragDropType.VideoWindow || type == (int)EnumDragDropType.VideoWindowWebcam) {
							break;
						}
					}
				}
				using (Graphics graphics2 = Graphics.FromImage(this.overlayImage)) {
					graphics2.Clear(Color.Transparent);
					foreach (ClassIconObjectPair input in this.iconPairs.Skip(i)) {
						try {
							this.iconRenderer.DrawIconObject(graphics2, input);
						} catch {
						}
					}
				}
				this.iconRenderer.EndDrawing();
				// Handlers run while the lock is held and receive the canvas's own bitmaps, not
				// copies.
				this.renderedHandler?.Invoke(this.mainImage, this.overlayImage);
			} catch (Exception ex) {
				Console.WriteLine(ex.StackTrace);
				// Errors anywhere in the pass are logged to the console and to the instance log,
				// so callers see no exception.
				GlobalObjects.utils.LogInstanceMessage(StringTable.ctw(-1219219394) + ex.Message);
			}
		}
	}

	/// <summary>
	/// x and y are fractions of the render size; 0.5 and 0.5 on 1920 by 1080 give pixel 960, 540.
	/// IconObjectBase pairs are moved to that point, other hits go to the interaction handler.
	/// </summary>
	internal void HandleMouseUp(MouseButtons button, float x, float y) {
		Size size = TemplateHandler.Instance.RenderSize;
		int pixelX = (int)(x * size.Width);
		int pixelY = (int)(y * size.Height);
		ClassIconObjectPair clickedPair = this.FindObjectAt(new Point(pixelX, pixelY));
		if (clickedPair != null) {
			IconObjectBase iconObject = clickedPair as IconObjectBase;
			if (iconObject != null) {
				iconObject.SetLocation(pixelX, pixelY);
			} else {
				this.interactionHandler.ControlClicked(clickedPair);
			}
		}
	}

	/// <summary>
	/// Appends to iconPairs. Types 2, 94, 95 and 96 get no pair; the factory's result is also
	/// skipped when null.
	/// </summary>
	private void BuildIconPairs(ClassTemplateLayout layout) {
		foreach (ClassIconObject classIconObject in layout.IconObjects) {
			ClassIconObjectPair classIconObjectPair = null;
			switch ((int)classIconObject.type) {
			case 2:
			case 94:
			case 95:
			case 96:
				classIconObjectPair = null;
				break;
			case (int)EnumDragDropType.AllDelegates:
			{
				ParticipantListView participantListView = new ParticipantListView(classIconObject);
				participantListView.AddSelectionHandler(SynopticCanvas.OnParticipantSelected);
				classIconObjectPair = participantListView;
				break;
			}
			case (int)EnumDragDropType.ConnectAllAudioControl:
				classIconObjectPair = new AudioInputControl(classIconObject);
				break;
			default:
				classIconObjectPair = ClassIconObjectPair.CreateFromIconObject(classIconObject);
				break;
			}
			if (classIconObjectPair != null) {
				this.iconPairs.Add(classIconObjectPair);
			}
		}
		// Pinned links are resolved in a second pass so a target listed after the touch action can
		// still be found.
		foreach (ClassIconObjectPair classIconObjectPair2 in this.iconPairs) {
			int type = (int)classIconObjectPair2.iconobject.type;
			if (type == (int)EnumDragDropType.TouchPlusAction || type == (int)EnumDragDropType.TouchMinusAction) {
				this.LinkPinnedObject(classIconObjectPair2);
			}
		}
	}

	/// <summary>
	/// The cast throws if the argument is not a Participant. The screen is updated for every
	/// selection, but the video, call and web-view steps only run when the local participant is a
	/// technician.
	/// </summary>
	internal static void OnParticipantSelected(object participant) {
		SynopticCanvas.currentParticipant = (Participant)participant;
		TemplateHandler.Instance.UpdateScreen();
		if (FormEasyConfConnect.MainLiveAudioVideoStream.CurrentParticipant.Istechnician) {
			GlobalObjects.StreamCameras[4].VideoChannelDecodeNumber = SynopticCanvas.currentParticipant.VideoChannel;
			FormEasyConfConnect.MainLiveAudioVideoStream.RequestVideoChannel(5, (byte)SynopticCanvas.currentParticipant.VideoChannel);
			FormEasyConfConnect.MainLiveAudioVideoStream.oneToOneCall = new OneToOneCallClass();
			FormEasyConfConnect.MainLiveAudioVideoStream.SendOneOnOneUpdate();
			ChatSelectedParticipantEvent selectedEvent = new ChatSelectedParticipantEvent() { SelectedParticipantGuid = SynopticCanvas.currentParticipant.ID };
			// The JSON event is sent only once the web view and its CoreWebView2 exist; otherwise
			// the chat view is not told.
			if (WebViewHost.webView != null && WebViewHost.webView.CoreWebView2 != null) {
				WebViewHost.webView.CoreWebView2.PostWebMessageAsJson(JsonConvert.SerializeObject(selectedEvent));
			}
		}
	}

	/// <summary>
	/// An empty PinnedId means unpinned. The first pair with a matching identifier wins, and with
	/// no match PinnedObject is left as it was.
	/// </summary>
	private void LinkPinnedObject(ClassIconObjectPair pair) {
		if (pair.iconobject.PinnedId != Guid.Empty) {
			foreach (ClassIconObjectPair classIconObjectPair in this.iconPairs) {
				if (classIconObjectPair.iconobject.UniqueIdentifier == pair.iconobject.PinnedId) {
					pair.PinnedObject = classIconObjectPair;
					break;
				}
			}
		}
	}

	/// <summary>
	/// A negative delta resizes an IconObjectBase at the pointer; zero or positive offsets it.
	/// Other pairs get the raw delta through ControlScrolled.
	/// </summary>
	internal void HandleMouseWheel(int delta, float x, float y) {
		if (this.currentLayout != null) {
			Size size = TemplateHandler.Instance.RenderSize;
			int pixelX = (int)(x * size.Width);
			int pixelY = (int)(y * size.Height);
			ClassIconObjectPair classIconObjectPair = this.FindObjectAt(new Point(pixelX, pixelY));
			if (classIconObjectPair != null) {
				IconObjectBase iconObject = classIconObjectPair as IconObjectBase;
				if (iconObject != null) {
					if (delta < 0) {
						iconObject.SetSize(pixelX, pixelY);
					} else {
						iconObject.Offset(pixelX, pixelY);
					}
				} else {
					this.interactionHandler.ControlScrolled(classIconObjectPair, delta);
				}
			}
		}
	}

	/// <summary>
	/// FPLL is in render pixels. An IconObjectBase hit ends the search at once. A plain pair counts
	/// only when its rectangle contains the point, its EnabledState is the default and its type is
	/// in the list below. The break there only leaves the switch, so a later matching plain pair
	/// replaces an earlier one.
	/// </summary>
	public ClassIconObjectPair FindObjectAt(Point FPLL) {
		ClassIconObjectPair classIconObjectPair = null;
		Size size = TemplateHandler.Instance.RenderSize;
		foreach (ClassIconObjectPair classIconObjectPair2 in this.iconPairs) {
			IconObjectBase iconObject = classIconObjectPair2 as IconObjectBase;
			if (iconObject != null) {
				if (iconObject.HitTest(FPLL.X, FPLL.Y, this.currentLayout.Width, this.currentLayout.Height, size)) {
					classIconObjectPair = classIconObjectPair2;
					break;
				}
			} else if (classIconObjectPair2.iconobject.GetRectangle(this.currentLayout.Width, this.currentLayout.Height, size).Contains(FPLL)) {
				if (classIconObjectPair2.EnabledState == default(EnumControlButtonEnabledState)) {
					switch ((int)classIconObjectPair2.iconobject.type) {
					case 0:
					case 1:
					case 2:
					case 32:
					case 42:
					case 50:
					case 51:
					case 53:
					case 54:
					case 55:
					case 57:
					case 58:
					case 60:
					case 61:
					case 63:
					case 64:
					case 65:
					case 66:
					case 70:
					case 71:
					case 77:
					case 79:
					case 83:
					case 84:
					case 85:
					case 86:
					case 87:
					case 88:
					case 89:
					case 90:
					case 91:
					case 92:
					case 94:
					case 95:
					case 98:
					case 99:
					case 100:
					case 101:
					case 102:
					case 103:
					case 104:
					case 105:
					case 106:
					case 107:
					case 112:
					case 113:
					case 114:
					case 115:
					case 116:
					case 117:
					case 118:
					case 122:
					case 123:
					case 125:
					case 126:
					case 133:
					case 134:
					case 135:
					case 138:
					case 140:
					case 141:
					case 142:
					case 143:
					case 144:
					case 146:
					case 164:
					case 172:
					case 173:
					case 175:
					case 189:
					case 190:
					case 191:
					case 192:
						classIconObjectPair = classIconObjectPair2;
						break;
					}
				}
			}
		}
		// When the selection moves away from an audio input control, its selection is reset and
		// the screen updated before the new selection is stored.
		if (this.selectedPair != null && (classIconObjectPair == null || classIconObjectPair != this.selectedPair)) {
			if ((int)this.selectedPair.iconobject.type == (int)EnumDragDropType.ConnectAllAudioControl) {
				(this.selectedPair as AudioInputControl).ResetSelection();
				TemplateHandler.Instance.UpdateScreen();
			}
		}
		this.selectedPair = classIconObjectPair;
		return classIconObjectPair;
	}

	/// <summary>
	/// Each list view's static selection handler is detached before the pair is disposed, so it can
	/// no longer update the shared participant.
	/// </summary>
	public void Dispose() {
		lock (SynopticCanvas.syncRoot) {
			foreach (ClassIconObjectPair classIconObjectPair in this.iconPairs) {
				ParticipantListView participantListView = classIconObjectPair as ParticipantListView;
				if (participantListView != null) {
					participantListView.RemoveSelectionHandler(SynopticCanvas.OnParticipantSelected);
				}
				classIconObjectPair.Dispose();
			}
			this.DisposeImages();
		}
	}

	/// <summary>
	/// Exceptions that escape the layered pass are timestamped in lastRefreshError and written to
	/// the console.
	/// </summary>
	internal void Refresh() {
		try {
			lock (SynopticCanvas.syncRoot) {
				this.RedrawVisuals();
			}
		} catch (Exception ex) {
			this.lastRefreshError = DateTime.Now;
			Console.WriteLine("Template Container - Update Static Displayed Visuals - Exception error:" + ex.StackTrace);
		}
	}

	/// <summary>
	/// Redraws the layered bitmaps under the shared lock, ignoring the task argument.
	/// </summary>
	private void OnRenderCompleted(Task task) {
		lock (SynopticCanvas.syncRoot) {
			this.RedrawVisuals();
		}
	}

	private sealed partial class RenderRequest {
		public SynopticCanvas owner;
		public NameSpaceSynopticEditor.ClassTemplateLayout layout;
		public IMouseEventListener handler;
		public IClassIconObjectPainter renderer;
	}
}
