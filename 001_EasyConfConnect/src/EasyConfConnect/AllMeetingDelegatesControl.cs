/*
 * Draws a scrollable, multi-column list of meeting participants inside a template rectangle, and
 * turns clicks, drags and scroll steps into selection and scrolling. Rows are coloured and grouped
 * by attendance, microphone and raised-hand state. DrawMe lays out the rows, records each visible
 * row's rectangle in allDrawnPersons, and stores the row height and total list height.
 * ProcessClick hit-tests against those rectangles, while the drag and scroll handlers send a new
 * offset through SetNewOffset, which clamps it and asks for a redraw. The input handlers rely on
 * the template, rectangles and heights saved by an earlier DrawMe.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using AppKit;
using CoreGraphics;
using EasyConfConnect;
using EasyConfConnectLibV2.Net.Models.Api;
using GlobalSharedDataLib;
using GlobalSharedDataLib.Models.Enums;
using GlobalSharedDataLib.GalmeTo;
using GlobalSharedDataLib.GalmeTo.Models;
using GlobalSharedDataLib.GalmeTo.Models.Enums;
using GalmeTo;
using GalmeTo.Helpers;
using NameSpaceSynopticEditor;

namespace EasyConfConnect
{
	class AllMeetingDelegatesControl : ClassIconObjectPairHandlingInterface
	{
		public static readonly EnumDragDropType Type = EnumDragDropType.AllMeetingDelegatesList;
		public static readonly String HumanReadableType = "All meeting delegates list";
		ClassTemplateLayout template;
		/// <summary>
		/// Pairs a participant with the rectangle its row took in the last draw, so a click can be
		/// mapped back to that person.
		/// </summary>
		public class PersonAndPosition{
			public Rectangle position;
			public Participant participant;
			public PersonAndPosition(Participant participant, Rectangle position)
			{
				this.participant = participant;
				this.position = position;
			}
		}
		internal static DragDropObject GetDragDropObject()
		{
			return new DragDropObject(Type, HumanReadableType);
		}

		internal AllMeetingDelegatesControl(ClassIconObject iconobject) : base(iconobject)
		{
		}

		internal override void DrawMe(System.Drawing.Bitmap bmp, System.Runtime.InteropServices.GCHandle bmpHandle, GalmeTo.SeatEntry clientSeat, CoreGraphics.CGContext g = null, ClassTemplateLayout _template = null)
		{
			Size templateSize = TemplateHandler.Instance.RenderSize;
			template = _template;
			var rect = iconobject.GetRectangle(_template.Width, _template.Height, templateSize);
			g.OSSetClip(rect);
			var lineLeftThickness = 4;
			var columnCountMax = iconobject.speechTimeSettings.Columns;
			var columnIndex = 0;
			var columnWidth = rect.Width / columnCountMax;
			var borderColor = iconobject.LabelColor.ToOSColor();
			if (FormEasyConfConnect.MainLiveAudioVideoStream.Participants != null)
			{
				// Yoffset is zero or negative once clamped by SetNewOffset, so rows scrolled above
				// the list start above rect.Top; they are skipped by the visibility test but still
				// counted.
				var top = rect.Top + Yoffset;
				int lineHeight;
				// Row height is measured from a sample text image, so it follows the label font;
				// it is also saved as AmountInList, the unit for scroll steps.
				using (var img = ImageHandler.GetTextImage("NORRIRA-AudioVisual", this))
				{
					lineHeight = img.OSHeight();
				}
				AmountInList = lineHeight;
				const int textpadding = 8;
				int fontSize = (int)iconobject.LabelFontSize, newTotalLines = 0;
				var fontName = iconobject.LabelFontName;
				var fontStyle = iconobject.LabelFontStyle;
				// Fills columns left to right, then moves down one row. With 3 columns and 7
				// people the column indices run 0,1,2,0,1,2,0, and newTotalLines grows at each
				// index 0, giving three rows of height. Only rows overlapping rect are drawn and
				// recorded.
				Action<Participant, int> drawLine = (person, color) =>
				{
					if (top + lineHeight >= rect.Top && top <= rect.Bottom)
					{
						var left = rect.Left + columnIndex * columnWidth;
						var position = new Rectangle(left, top, columnWidth, lineHeight);
						if(person == lastSelectedPerson)
						{
							g.OSFillRect(template.genericColorSettings.ListSelectionColor.ToOSColor(), position);
						}
						// Reserves a square as tall as the row at the right end, so the name text
						// stops before the raised-hand icon.
						var raiseHandWidth = person.RaiseHandStatus ? lineHeight : 0;
						ImageHandler.OSDrawText(g, person.Name, left + textpadding, top, columnWidth - textpadding - raiseHandWidth, 0, color.ToOSColor(), fontName, fontSize, fontStyle, EnumAllignment.Left);
						g.OSDrawLine(color.ToOSColor(), left + lineLeftThickness/2, top, left + lineLeftThickness/2, top + lineHeight, lineLeftThickness);
						if (iconobject.speechTimeSettings.border == enumBorderGenerators.All)
						{
							g.OSDrawLine(borderColor, left, top, left + columnWidth, top);
						}
						if (person.RaiseHandStatus)
						{
							var raiseHandRectangle = new Rectangle(left + columnWidth - lineHeight, top, raiseHandWidth, raiseHandWidth);
							raiseHandRectangle.Inflate(-3, -3);
							g.OSDrawImage(NSImage.ImageNamed("RaiseHand.png"), raiseHandRectangle);
						}

						allDrawnPersons.Add(new PersonAndPosition(person, position));
					}
					if (columnIndex == 0)
					{
						newTotalLines += lineHeight;
					}
					columnIndex++;
					if (columnIndex >= columnCountMax)
					{
						columnIndex = 0;
						top += lineHeight;
					}
				};
				var participants = FormEasyConfConnect.MainLiveAudioVideoStream.Participants;
				// Cleared before drawing so clicks only match rows placed in this pass.
				allDrawnPersons.Clear();
				// Order for everyone but technicians: granted microphones, pending requests,
				// raised hands, other online people by name, then offline people by name. Online
				// people with any other microphone status fall into none of these groups.
				if (!FormEasyConfConnect.MainLiveAudioVideoStream.CurrentParticipant.Istechnician) 
				{
					var presentPersons = participants.Where(x => x.IsOnline).ToList();
					var online = presentPersons.Where(p => p.IsOnline).Where(p => p.MicrophoneStatus == RequestStatus.Granted).OrderBy(p => p.MicrophoneStatusListOrder);
					var micPending = presentPersons.Where(p => p.IsOnline).Where(p => p.MicrophoneStatus == RequestStatus.Pending).OrderBy(p => p.MicrophoneStatusListOrder);
					var raisedHands = presentPersons.Where(p => p.IsOnline).Where(p => p.MicrophoneStatus == RequestStatus.None && p.RaiseHandStatus == true).OrderBy(p => p.RaiseHandListSort);

					var present = presentPersons.Where(p => p.IsOnline).Where(p => p.MicrophoneStatus == RequestStatus.None && p.RaiseHandStatus == false).OrderBy(p => p.Name);
					var absent = participants.Where(p => !p.IsOnline).OrderBy(p => p.Name);

					foreach (var item in online)
					{
						drawLine(item, template.genericColorSettings.ListMicColor);
					}

					foreach (var item in micPending)
					{
						drawLine(item, template.genericColorSettings.ListReqColor);
					}
					foreach (var item in raisedHands)
					{
						drawLine(item, template.genericColorSettings.ListResponseColor);
					}

					foreach (var item in present)
					{
						drawLine(item, template.genericColorSettings.ActiveAttendanceColor);
					}
					foreach (var item in absent)
					{
						drawLine(item, iconobject.LabelColor);
					}
				}
				else
				{
					//for technicians: waiting people first, then present, then absent
					var absent = participants.Where(p => !p.IsOnline & !p.InWaitingList).OrderBy(p => p.Name);
					// Here offline people are split by InWaitingList, and online people are listed
					// by name whatever their microphone or hand state.
					var pending = participants.Where(p => !p.IsOnline & p.InWaitingList).OrderBy(p => p.Name);
					var present = participants.Where(p => p.IsOnline).OrderBy(p => p.Name);

					foreach (var item in pending)
					{
						drawLine(item, template.genericColorSettings.WaitingColor);
					}
					foreach (var item in present)
					{
						drawLine(item, template.genericColorSettings.ActiveAttendanceColor);
					}
					foreach (var item in absent)
					{
						drawLine(item, iconobject.LabelColor);
					}
				}
				// TotalLines holds the list height in pixels, one lineHeight per row, not a count
				// of rows.
				TotalLines = newTotalLines;
				if (columnIndex > 0)
				{
					top += lineHeight;
				}
			}
			// Scroll indicator, drawn only when the list is taller than the rectangle. With height
			// 200, TotalLines 500 and Yoffset -150, the size is 60 and the fraction is 150/300, so
			// the bar starts 70 pixels below the top.
			if (TotalLines > rect.Height)
			{
				var indicatorSize = (int)Math.Min(rect.Height * 0.6, rect.Height * 0.3);
				var minY = rect.Top;
				var maxY = rect.Bottom - indicatorSize;
				var indicatorX = rect.Right - lineLeftThickness / 2;
				var indicatorY = (int)(minY + (maxY - minY) * ((float)-Yoffset / (TotalLines - rect.Height)));
				g.OSDrawLine(borderColor, indicatorX, indicatorY, indicatorX, indicatorY + indicatorSize, lineLeftThickness);
			}
			g.OSResetClip();
			if (iconobject.speechTimeSettings.border != enumBorderGenerators.None)
			{
				g.OSDrawRectangle(borderColor, rect);
			}
		}

		public event Action<Object> SelectedPersonChanged;

		Participant lastSelectedPerson = new Participant();
		List<PersonAndPosition> allDrawnPersons = new List<PersonAndPosition>();
		/// <summary>
		/// The first recorded rectangle that strictly contains the point wins, and its edges do not
		/// count. The event fires before the selection is stored, and the highlight only shows on
		/// the next draw.
		/// </summary>
		internal override void ProcessClick(int globalX, int globalY)
		{
			foreach (var item in allDrawnPersons)
			{
				if (globalX > item.position.X && globalX < (item.position.X + item.position.Width) && globalY > item.position.Y && globalY < (item.position.Y + item.position.Height))
				{
					SelectedPersonChanged?.Invoke(item.participant);
					lastSelectedPerson = item.participant;
					return;
				}
			}
		}

		/// <summary>
		/// Moving the pointer up by d pixels lowers the offset by d, so the content follows the
		/// pointer.
		/// </summary>
		internal override void ProcessDrag(Point locationInTemplate, Point previousLocationInTemplate)
		{
			SetNewOffset(Yoffset - (previousLocationInTemplate.Y - locationInTemplate.Y));
		}
		/// <summary>
		/// Scrolls 3.5 rows per step; with a 20-pixel row the offset drops by 70.
		/// </summary>
		internal override void ProcessScrollDown(int xInTemplate = 0, int yInTemplate = 0)
		{
			SetNewOffset(Yoffset - (int)(AmountInList * 3.5f));
		}

		internal override void ProcessScrollUp(int xInTemplate = 0, int yInTemplate = 0)
		{

			SetNewOffset(Yoffset + (int)(AmountInList * 3.5f));
		}

		/// <summary>
		/// Clamps the offset to the range from -(TotalLines - height) to 0. For example, with
		/// TotalLines 500 and height 200 the range is -300 to 0. When the list fits, the offset is
		/// left as it is, and a redraw is requested only when the value changes.
		/// </summary>
		void SetNewOffset(int newOffSet)
		{
			var listRectangle = iconobject.GetRectangle(template.Width, template.Height, TemplateHandler.Instance.RenderSize);
			if (TotalLines <= listRectangle.Height)
            {
				
            }
            else
            {
				var minOffset = TotalLines - listRectangle.Height;
				if (newOffSet > 0)
				{
					newOffSet = 0;
				}
				else if (newOffSet < -minOffset)
				{
					newOffSet = -minOffset;
				}
				if (newOffSet != Yoffset)
				{
					Yoffset = newOffSet;
					TemplateHandler.Instance.UpdateScreen();
				}
			}
		}
	}
}
