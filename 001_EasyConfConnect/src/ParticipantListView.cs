using System;
using System.Collections.Generic;
using System.Drawing;
using EasyConfConnect;
using EasyConfConnectLibV2.Net.Models.Api;
using GlobalSharedDataLib.GalmeTo.Models.Enums;
using System.Runtime.InteropServices;
using NameSpaceSynopticEditor;
using System.Linq;

/// <summary>
/// Represents the participant list item in the Synoptic.
/// This is a IconObject that gets drawn into a bitmap.
/// </summary>
internal sealed class ParticipantListView : IconObjectBase
{
    public  event Action<object> OnSelectedParticipant;

    public void AddSelectionHandler(Action<object> a){OnSelectedParticipant += a;}
    public void RemoveSelectionHandler(Action<object> a){OnSelectedParticipant -= a;}

    private ClassTemplateLayout mParentLayout;
    private Participant mSelectedLine = new Participant();
    private List<ParticipantHit> mParticipantReorganised = new List<ParticipantHit>();
    internal ParticipantListView(ClassIconObject Model) : base(Model)
    {
    }

    /// <summary>
    /// The properties for the component
    /// </summary>
    public static readonly EnumDragDropType DefaultDragDropType = EnumDragDropType.SpeechTimeIcon;
    public static readonly string DefaultLabel = "DRAGDROP_SpeechTimeIcon";

    internal static DragDropData CreateDefaultDragDrop()
    {
        var draggableComponent = new DragDropData(DefaultDragDropType, DefaultLabel);
        return draggableComponent;
    }

    /// <summary>
    /// draw the object as is into a specified graphics
    /// </summary>
    /// <param name="bmp">to adjust the resolution.</param>
    /// <param name="objectBitmap">
    /// is the object's bitmap inside the synoptic 
    /// the rectangle in this bitmap serves to indicate how to position
    /// the object. E.g. with anchor setting to left and middle and a width
    /// of 20% then the draw function would have the scale factored rectangle
    /// covering the middle - left part of this object's bitmap
    /// </param>
    /// <param name="g">
    /// is the graphics to draw this object into.
    /// The object's bitmap (objectBitmap above) has the same dimensions
    /// as this graphics and therefor draw inside this graphics without considering
    /// anchors widths or heights percentages. If there are no children then
    /// don't use the objectBitmap at all (most likely cause for reason)
    ///
    /// </param>
    ///
    override internal void Render(Bitmap bmp, System.Runtime.InteropServices.GCHandle objectBitmap, RenderContext context, 
        System.Drawing.Graphics g = null, ClassTemplateLayout parentLayout = null)
    {
        Size synopticSize = TemplateHandler.Instance.RenderSize;
        mParentLayout = parentLayout;
        // parentLayout defaults to null, but it is dereferenced here, so callers must always pass
        // it. Storing it first lets ScrollLines and the selection colour use it later, so Render
        // must run before any scrolling.
        Rectangle position = iconobject.GetRectangle(parentLayout.Width, parentLayout.Height, synopticSize);

        GraphicsHelper.SetClip(g, position);
        int borderWidth = 4;
        int columns = iconobject.speechTimeSettings.Columns;
        int itemCount = 0;
        // Columns must be at least 1, or this division throws. For example, a width of 600 with 3
        // columns gives 200-pixel columns.
        int columnWidth = position.Width / columns;
        Color borderColor = GraphicsHelper.GetColorWithAlpha(iconobject.LabelColor, -1);
        var ParticipantList = FormEasyConfConnect.MainLiveAudioVideoStream.Participants;

        if (ParticipantList != null)
        {
            // Yoffset is kept between -maxScroll and 0, so a negative value moves the first rows
            // above the top edge.
            int y = position.Top + Yoffset;
            int LineHeight;
            using (Image labelImage = TextRenderer.RenderLabelImage("text size", (ClassIconObjectPair)this))
            {
                LineHeight = GraphicsHelper.GetImageHeight(labelImage);
            }
            // The line height is kept so that the wheel handlers can step by 3.5 lines. For
            // example, a line height of 20 gives a step of 70 pixels.
            AmountInList = LineHeight;
            TotalLines= 0;
            int fontSize = (int)iconobject.LabelFontSize;
            string font = iconobject.LabelFontName;
            string style = iconobject.LabelFontStyle;
            int x = 8;
             
             
            Action<Participant, int> DrawParticipant = (line, color) =>
             {

                 // Draw the line and create the rectangle
                 if (y + LineHeight >= position.Top && y <= position.Bottom)
                 {
                     int columnX = position.Left + itemCount * columnWidth;
                     Rectangle rowRect = new Rectangle(columnX, y, columnWidth, LineHeight);

                     if(line == this.mSelectedLine)
                     {
                         GraphicsHelper.DrawRectangle(g, GraphicsHelper.GetColorWithAlpha(
                             this.mParentLayout.genericColorSettings.ListSelectionColor, -1), rowRect);
                     }

                     // When a hand is raised, a square one line high is held back for the icon, so
                     // the text box loses that much width.
                     int rectHeight = line.RaiseHandStatus ? LineHeight : 0;
                     TextRenderer.DrawMultilineText(g, line.Name, columnX + x, y, columnWidth - x - rectHeight, 0,
                         GraphicsHelper.GetColorWithAlpha(color, -1), font,
                          fontSize, style, GalmeTo.EnumAllignment.STRETCH, 0);

                     // Draw the vertical marker line
                     GraphicsHelper.DrawLine(g, GraphicsHelper.GetColorWithAlpha(color, -1),
                         columnX + borderWidth / 2, y, columnX + borderWidth / 2, y + LineHeight, borderWidth);

                     if (iconobject.speechTimeSettings.border == enumBorderGenerators.All)
                     {
                         GraphicsHelper.DrawLine(g, borderColor, columnX, y,
                             columnX + columnWidth, y, 1);
                     }

                     if (line.RaiseHandStatus)
                     {
                         var rect = new Rectangle(
                             columnX + columnWidth - LineHeight,
                             y, rectHeight, rectHeight
                         );
                         // The icon is shrunk by 3 pixels on each side. For example, a line height
                         // of 30 gives a 24x24 icon.
                         rect.Inflate(-3, -3);
                         GraphicsHelper.DrawImage(
                             g, LocalizedResources.GetBitmapResource7(), rect, 1.0f);
                     }

                     // Add to lines list
                     mParticipantReorganised.Add(new ParticipantHit(line, rowRect));

                 }

                 // Update column and row positions
                 if (itemCount == 0) TotalLines += LineHeight;
                 itemCount++;
                 // The row advances only after every column is filled, so participants fill rows
                 // left to right.
                 if (itemCount >= columns)
                 {
                     itemCount = 0;
                     y += LineHeight;
                 }


             };

            // The hit list is rebuilt on every render and holds only the rows drawn this pass.
            // SetLocation therefore hit-tests against what was last on screen.
            mParticipantReorganised.Clear();

            // Non-technicians see speakers, then requests, raised hands, other online attendees
            // and finally offline ones. Technicians see the waiting room first.
            if (!FormEasyConfConnect.MainLiveAudioVideoStream.CurrentParticipant.Istechnician)
            {
                // show all online participants by microphone and hand status, then the offline ones
                var onlineList = ParticipantList.Where(p => p.IsOnline).ToList();

                // Active microphones on top, then requests, raised hands and the other attendees
                var micTalking = onlineList
                    .Where(p => p.MicrophoneStatus == RequestStatus.TALKING)
                    .OrderBy(p => p.MicrophoneStatusListOrder);

                var micRequests = onlineList
                    .Where(p => p.MicrophoneStatus == RequestStatus.WAITING)
                    .OrderBy(p => p.MicrophoneStatusListOrder);

                var orderedUsersRaiseHand = onlineList
                    .Where(p => p.MicrophoneStatus == RequestStatus.NONE && p.RaiseHandStatus)
                    .OrderBy(p => p.RaiseHandListSort);

                var attendance = onlineList
                    .Where(p => p.MicrophoneStatus == RequestStatus.NONE && !p.RaiseHandStatus)
                    .OrderBy(p => p.Name);

                var offline= ParticipantList.Where(p => !p.IsOnline).OrderBy(p => p.Name);

                foreach (var line in micTalking)
                {
                    DrawParticipant(line, mParentLayout.genericColorSettings.ListMicColor);
                }

                foreach (var line in micRequests)
                {
                    DrawParticipant(line, mParentLayout.genericColorSettings.ListReqColor);
                }

                foreach (var line in orderedUsersRaiseHand)
                {
                    DrawParticipant(line, mParentLayout.genericColorSettings.ListResponseColor);
                }

				foreach (var line in attendance)
				{
					bool isRemote = line.IsRemoteDelegate;
					int colour = isRemote ? mParentLayout.genericColorSettings.ListRemoteAttendanceColor :
						mParentLayout.genericColorSettings.ListAttendanceColor;
					DrawParticipant(line, colour);
				}

                foreach (var line in offline)
                {
                    DrawParticipant(line, iconobject.LabelColor);
                }
			}
            else
            {
                // show the waiting room first, then the online participants, then the other offline ones
                var offlineRest = ParticipantList.Where(p => !p.IsOnline && !p.InWaitingList).OrderBy(p => p.Name);
                var orderedUsers = ParticipantList.Where(p => !p.IsOnline && p.InWaitingList).OrderBy(p=> p.Name);
                var rest = ParticipantList.Where(p => p.IsOnline).OrderBy(p => p.Name);
                foreach (var line in orderedUsers)
                {
                    DrawParticipant(line, mParentLayout.genericColorSettings.WaitingColor);
                }
                foreach (var line in rest)
                {
					bool isRemote = line.IsRemoteDelegate;
					int colour = isRemote ? mParentLayout.genericColorSettings.ListRemoteAttendanceColor : 
                        mParentLayout.genericColorSettings.ListAttendanceColor;
					DrawParticipant(line, colour);
				}
                foreach (var line in offlineRest)
                {
                    DrawParticipant(line, iconobject.LabelColor);
                }
            }
        }
       



        var rect = iconobject.GetRectangle(
       parentLayout.Width,
       parentLayout.Height,
       synopticSize);


        // Draw Scrollbar
        if (TotalLines > rect.Height)
        {

            // 30% of the rectangle height
            int scrollbarHeight = (int)Math.Min(rect.Height * 0.6, rect.Height * 0.3);

            int scrollbarTopLimit = rect.Top;
            int scrollbarBottomLimit = (rect.Bottom - scrollbarHeight);

            // Position at the far right
            int scrollbarX = rect.Right - (borderWidth / 2);

            // Calculate the Y position based on the scroll progress
            int scrollbarY = (int)(
                scrollbarTopLimit +
                ((scrollbarBottomLimit - scrollbarTopLimit) *
                ((float)-Yoffset / (TotalLines - rect.Height)))
            );

            GraphicsHelper.DrawLine(g, borderColor,
                scrollbarX, scrollbarY, scrollbarX, scrollbarY + scrollbarHeight, borderWidth);
        }

        GraphicsHelper.ResetClip(g);

        // The outline is drawn after the rows and scrollbar so it stays on top of them.
        if (iconobject.speechTimeSettings.border != enumBorderGenerators.None)
        {
            GraphicsHelper.DrawRectangleOutline(g, borderColor, position, 1);
        }
    }

    internal override void SetLocation(int x, int y)
    {
        foreach (var line in mParticipantReorganised)
        {
            // The bounds test is strict, so clicks exactly on a row's edge select nothing. Only
            // the first matching row is used.
            if (x > line.Bounds.X && x < line.Bounds.X + line.Bounds.Width
               && y > line.Bounds.Y && y < line.Bounds.Y + line.Bounds.Height)
            {
                // The event fires for every user, but only technicians change the highlighted
                // selection.
                OnSelectedParticipant?.Invoke(line.Participant);
                if (FormEasyConfConnect.MainLiveAudioVideoStream.CurrentParticipant.Istechnician)
                {
                    mSelectedLine = line.Participant;
                    TemplateHandler.Instance.UpdateScreen();
                }
                break;
            }
        }
    }

    /// <summary>
    /// called when a user drags the mouse on the screen.
    /// </summary>
    /// <param name="StartPosition"></param>
    /// <param name="EndPosition"></param>
    internal override void SetCorners(Point StartPosition, Point EndPosition)
    {
        // Dragging downwards raises Yoffset towards 0, so the content follows the pointer.
        ScrollLines(Yoffset - (EndPosition.Y - StartPosition.Y));
    }

    internal override void SetSize(int x = 0, int y = 0)
    {
        
        // This handler scrolls content up by 3.5 lines, and Offset scrolls it back down.
        ScrollLines(Yoffset - ((int)(AmountInList * 3.5)));
    }

    internal override void Offset(int x = 0, int y = 0)
    {
        ScrollLines(Yoffset + ((int)(AmountInList * 3.5)));
    }

    private void ScrollLines(int newYOffset)
    {
        Rectangle rect = iconobject.GetRectangle(
        mParentLayout.Width,
        mParentLayout.Height,
        TemplateHandler.Instance.RenderSize);

        // When everything fits, the offset is left untouched and no redraw is triggered.
        if (TotalLines <= rect.Height) return;
        var maxScroll = TotalLines - rect.Height;

        // Yoffset is clamped to [-maxScroll, 0]. For example, TotalLines 500 in a 300-pixel
        // rectangle allows -200 to 0.
        if (newYOffset > 0)
        {
            newYOffset = 0;
        }
        else if (newYOffset < -maxScroll)
        {
            newYOffset = -maxScroll;
        }
        // A redraw is requested only when the offset actually changes, so repeated scrolling at a
        // limit costs nothing.
        if (newYOffset != Yoffset)
        {
            Yoffset = newYOffset;
            TemplateHandler.Instance.UpdateScreen();
        }

    }

    /// <summary>
    /// This pairs a participant with the rectangle it occupied in the last render, for click
    /// hit-testing.
    /// </summary>
    public sealed class ParticipantHit
    {
        public Rectangle Bounds;
        public Participant Participant;

        public ParticipantHit(Participant line, Rectangle rectangle)
        {
            Participant = line;
            Bounds = rectangle;
        }
    }

}
