/*
 * Draws one template's icon objects onto a CoreGraphics context for the meeting client and turns
 * live meeting, voting, audio and connection state into images, colour fills and text labels. A
 * drawing pass calls SetCurrentTemplate first, then StartDrawing, then DrawIconObject once per
 * icon object, then EndDrawing. StartDrawing clears three video-window rectangles. DrawIconObject
 * fills those rectangles as it meets video icons, and EndDrawing hands them to the main form.
 * EndDrawing also removes the follow-up web view when the template has no web-page icon. The
 * PaintText, PaintWrappedText and GetButtonImage helpers are static so they can be used with any
 * template.
 */
using System;
using System.Drawing;
using System.Linq;
using EasyConfConnectLib;
using EasyConfConnectLib.MVIHandlers;
using EasyConfConnectLibV2.Api;
using EasyConfConnectLibV2.Model;
using EasyConfConnectLibV2.Net.Models;
using GlobalSharedDataLib.GalmeTo.Models.Enums;
using GalmeTo;
using NameSpaceMeetingPresenter;
using NameSpaceSynopticEditor;

namespace EasyConfConnect
{
	/// <summary>
	/// Holds state between calls, so one instance must not serve two drawing passes at once: the
	/// current template and the three rectangles are shared by every call in a pass.
	/// </summary>
	class EasyConfIconObjectPainter : IClassIconObjectPainter
	{
		/// <summary>
		/// Set by SetCurrentTemplate and read by every drawing method. EndDrawing and
		/// DrawIconObject use it without a null check, so a template must be set before a pass
		/// starts.
		/// </summary>
		ClassTemplateLayout _template;
		/// <summary>
		/// Fractions of the render size, not pixels: X, Y, Width and Height are each divided by the
		/// render width or height. They stay Empty when the template has no icon of the matching
		/// type. When a template has two icons of the same video type, the one drawn last wins.
		/// </summary>
		RectangleF mainVideoWindowPosition, OneOnOneVideoWindowPosition, webcamVideoWindowPosition;

		public void SetCurrentTemplate(ClassTemplateLayout template)
		{
			// A null template is only logged and is still stored, so the next EndDrawing or
			// DrawIconObject call will dereference null.
			if (template == null)
				Console.WriteLine("Setting template to null?");

			_template = template;
		}

		public void StartDrawing()
		{
			// Cleared at the start of each pass so that a template without a video icon does not
			// keep the previous template's window position.
			mainVideoWindowPosition = RectangleF.Empty;
			webcamVideoWindowPosition = RectangleF.Empty;
			OneOnOneVideoWindowPosition = RectangleF.Empty;
		}
		
		public void EndDrawing()
		{
			// Checks the whole template and not just the icons drawn in this pass, so a web-page
			// icon skipped by an early return in DrawIconObject still counts as present.
			var hasWebPage = _template.IconObjects.Exists(s => s.type.Equals(EnumDragDropType.FollowUpWebPage));

			// The web view is removed on the UI thread through BeginInvokeOnMainThread, so it
			// happens after this method returns. The FollowUpWebPage case sets the view the same
			// way.
			if(!hasWebPage)
				GalmeTo.GlobalObjects.mainDisplay.mainDisplayView.BeginInvokeOnMainThread(() => {	WebviewFactory.UnsetInForm(FormEasyConfConnect.main.mainDisplayView.View, false); });

			// Must run after every DrawIconObject call of the pass, because the video cases below
			// fill these rectangles while drawing.
			FormEasyConfConnect.main.SetMainVideoWindowsPosition(mainVideoWindowPosition);
			FormEasyConfConnect.main.SetWebcamVideoWindowsPosition(webcamVideoWindowPosition);
			FormEasyConfConnect.main.SetOneOnOnePosition(OneOnOneVideoWindowPosition);
		}


		public void DrawIconObject(CoreGraphics.CGContext g, ClassIconObjectPair _iconObject)
		{
			// With no stream channel nothing is drawn at all, and the video rectangles of this
			// pass stay Empty.
			if (FormEasyConfConnect.MainLiveAudioVideoStream.StreamChannel == null)
				return;
				   
			// Null when the identity has no initial meeting conditions. Each voting case checks
			// for null before dereferencing, either directly or through the null-coalesced count
			// used as a bound.
			VotingActivity votingActivity = FormEasyConfConnect.MainLiveAudioVideoStream.StreamChannel.myIdentity.initialMeetingConditions?.votingActivity;

			Size renderSize = TemplateHandler.Instance.RenderSize;
			
			// Icons whose TagVisibility contains "manage" are skipped completely unless the
			// channel allows manage buttons.
			if (_iconObject.iconobject.TagVisibility.Contains("manage") && !FormEasyConfConnect.MainLiveAudioVideoStream.StreamChannel.ShowManageButtons)
				return;

			// Icon pairs that implement ClassIconObjectPairHandlingInterface draw themselves and
			// never reach the type switch below.
			var co = _iconObject as ClassIconObjectPairHandlingInterface;

			if (co != null) 
				co.DrawMe(null, default(System.Runtime.InteropServices.GCHandle), null, g, _template);
			else {
				switch (_iconObject.iconobject.type) {
					case EnumDragDropType.FollowUpWebPage:
						// Only queues placing the web view for this icon on the UI thread and
						// draws nothing on the context.
						FormEasyConfConnect.main.mainDisplayView.BeginInvokeOnMainThread(() => { WebviewFactory.SetInFormUsingIconObject(FormEasyConfConnect.main.mainDisplayView.View, _iconObject); });
						break;
					case EnumDragDropType.PlusButton:
						// Nothing is drawn when the template's plus image hash does not resolve to
						// an NSImage.
						AppKit.NSImage plusImage = ImageHandler.GetImageByHash(_template.IconPlusHash) as AppKit.NSImage;
						if (plusImage != null)
						{
							var plusOpacity = 1f;
							// The button is dimmed to 0.35 only when it is pinned to a
							// translation-channel label and the channel number is already at or
							// above the channel count. For example, with 3 channels, numbers 0 to
							// 2 draw at full opacity and 3 draws dimmed. With no pinned object,
							// the null-conditional comparison is false and the button stays at
							// full opacity.
							if (_iconObject.PinnedObject?.iconobject.type == EnumDragDropType.TranslationChannelName
							    && !(EasyConfConnectLibV2.Net.Models.GlobalObjects.topSettings.applicationSettings.ChannelNumber < EasyConfConnectLibV2.Net.Models.GlobalObjects.AmountOfTranslationChannels))
								plusOpacity = 0.35f;

							g.OSDrawImage(plusImage, _iconObject.iconobject.GetRectangle(_template.Width, _template.Height, renderSize), plusOpacity);
						}
						break;
					case EnumDragDropType.MinusButton:
						AppKit.NSImage minusImage = ImageHandler.GetImageByHash(_template.IconMinusHash) as AppKit.NSImage;
						if (minusImage != null)
						{
							var minusOpacity = 1f;
							// The minus button is dimmed when pinned to a channel label and the
							// channel is already 0, which the TranslationChannelName case shows as
							// "Floor".
							if (_iconObject.PinnedObject?.iconobject.type == EnumDragDropType.TranslationChannelName
							    && EasyConfConnectLibV2.Net.Models.GlobalObjects.topSettings.applicationSettings.ChannelNumber == 0)
								minusOpacity = 0.35f;

							g.OSDrawImage(minusImage, _iconObject.iconobject.GetRectangle(_template.Width, _template.Height, renderSize), minusOpacity);
						}
						break;
					case EnumDragDropType.TranslationChannelName:
						int channelNumber = EasyConfConnectLibV2.Net.Models.GlobalObjects.topSettings.applicationSettings.ChannelNumber;
						String channelText;
						// Channel 0 is labelled "Floor". Any other number is appended, so 2 gives
						// "Translation channel 2".
						if (channelNumber == 0)
							channelText = "Floor";
						else
							channelText = "Translation channel " + channelNumber.ToString();

						PaintText(g, channelText, _iconObject, _template);
						break;
					case EnumDragDropType.VotingMajority:
						if (votingActivity != null)
							PaintText(g, votingActivity.Voting.VotingResults.VotingTotalResults.MajorityText, _iconObject, _template);
						break;
					case EnumDragDropType.VotingQuorum:
						if (votingActivity != null)
							PaintText(g, votingActivity.Voting.VotingResults.VotingTotalResults.QuorumText, _iconObject, _template);
						break;
					case EnumDragDropType.ConnectionStatus:
						// The type name becomes a translation-key prefix, so the keys looked up
						// are like "ConnectionStatus-Approved" or
						// "ConnectionStatus-ConnectionFailed".
						String statusKey = _iconObject.iconobject.type.ToString() + "-";
						String statusText;

						// Precedence is approval first, then the failure count, then the rejected
						// reason. For example, an unapproved client with 4 failures shows
						// ConnectionFailed, while one with 3 failures still shows its
						// rejected-reason text.
						if (FormEasyConfConnect.MainLiveAudioVideoStream.MeetingInfo.Approved)
						{
							if (FormEasyConfConnect.MainLiveAudioVideoStream.StreamChannel.myIdentity.reason == RejectedReason.InWaitingQueue)
								statusText = TranslationHandler.Get(statusKey + "InWaitingQueue");
							else
								statusText = TranslationHandler.Get(statusKey + "Approved");
						}
						else if (FormEasyConfConnect.MainLiveAudioVideoStream.StreamChannel.ConnectionFailCount > 3)
						{
							statusText = TranslationHandler.Get(statusKey + "ConnectionFailed");
						}
						else
						{
							// The rejected reason's enum name completes the key, so every
							// RejectedReason value needs a matching translation entry.
							statusText = TranslationHandler.Get(statusKey + FormEasyConfConnect.MainLiveAudioVideoStream.RejectedReason.ToString());
							if (FormEasyConfConnect.MainLiveAudioVideoStream.StreamChannel.upgradelength > 0)
							{
								// The 100L literal makes the multiplication long, so a large
								// received count is not multiplied in int. For example, 512000
								// received of 1024000 gives 50 and " : 50%" is appended. Integer
								// division truncates, and the upgradelength > 0 check above
								// prevents division by zero.
								int upgradePercentage = (int)(FormEasyConfConnect.MainLiveAudioVideoStream.StreamChannel.CurrentUpgradeReceived * 100L / FormEasyConfConnect.MainLiveAudioVideoStream.StreamChannel.upgradelength);
								statusText += string.Format(" : {0}%", upgradePercentage);
							}
						}

						// The "[meetingroom]" placeholder in a translated text is replaced by the
						// meeting host name.
						if (statusText.Contains("[meetingroom]"))
							statusText = statusText.Replace("[meetingroom]", FormEasyConfConnect.MainLiveAudioVideoStream.MeetingInfo.HostName);

						PaintText(g, statusText, _iconObject, _template);
						break;
					case EnumDragDropType.ParticipantsToCastAVote:
						// Value is a 1-based answer number. A value below 1 is corrected to 1 and
						// written back into the icon object, so the template data itself changes.
						if (_iconObject.iconobject.Value < 1)
							_iconObject.iconobject.Value = 1;

						// With no voting activity the count is 0, so any Value of 1 or more fails
						// the check below. That keeps the dereference of votingActivity
						// unreachable when it is null.
						var answerCount = votingActivity?.Voting.Answers.AnswerContainer.Count ?? 0;

						String message2 = "-";

						// With 3 answers, Value 2 reads AnswerContainer[1], while Value 4 keeps
						// the "-" placeholder.
						if (!(_iconObject.iconobject.Value > answerCount))
							message2 = votingActivity.Voting.Answers.AnswerContainer[_iconObject.iconobject.Value -1].AnswerText;

						PaintText(g, message2, _iconObject, _template);
						break;
					case EnumDragDropType.ParticipantsPresentWitVote:
						if (votingActivity != null)
							PaintText(g, votingActivity.Voting.VotingResults.VotingTotalResults.TotalCastedVotes.ToString(), _iconObject, _template);
						else
							PaintText(g, "-", _iconObject, _template);
						break;
					case EnumDragDropType.ParticipantsPresentWithoutVote:
						// Without voting activity this case draws nothing, unlike
						// ParticipantsPresentWitVote, which draws "-".
						if (votingActivity != null) {
							String text = votingActivity.Voting.VotingResults.VotingTotalResults.NumberOfAuthorizedPresentParticipantsWithoutVote.ToString();
							if (text == "")
								text = "0";
							PaintText(g, text, _iconObject, _template);
						}
						break;
					// ViewHasCastedVote draws nothing in this painter.
					case EnumDragDropType.ViewHasCastedVote:
						break;
					case EnumDragDropType.VotingAnswerResultBar:

						if (votingActivity != null)
						{
							// The bar is drawn only when Value lies from 1 up to the result count.
							// This also guarantees the container is non-empty before Max is taken.
							if (_iconObject.iconobject.Value >= 1 && (_iconObject.iconobject.Value - 1) < votingActivity.Voting.VotingResults.VotingTotalResults.VotingAnswerResults.VotingAnswerResultContainer.Count) {
								var rect = _iconObject.iconobject.GetRectangle(_template.Width, _template.Height, renderSize);
								// Minimum bar height in pixels, so answers with few or no votes
								// still show a visible sliver.
								var barHeight = 5;

								var maxVotes = votingActivity.Voting.VotingResults.VotingTotalResults.VotingAnswerResults.VotingAnswerResultContainer.Max(s => s.NumberOfCasts);



								if (maxVotes > 0) {
									var votes = votingActivity.Voting.VotingResults.VotingTotalResults.VotingAnswerResults.VotingAnswerResultContainer[_iconObject.iconobject.Value - 1].NumberOfCasts;

									// The bar height is scaled against the most-voted answer, not
									// the total. For example, with 10 votes, a maximum of 40 and a
									// rectangle height of 100, the scale is 0.25 and the bar is 25
									// px. With 0 votes the result is 0 and the minimum of 5
									// applies.
									var scale = ((float)votes) / maxVotes;

									barHeight = Math.Max(barHeight, (int)(scale * rect.Height));
								}

								// Both branches below replace this value. The palette depends on
								// whether the voting uses custom answers and is indexed by Value -
								// 1.
								int color = _iconObject.iconobject.LabelColor;

								if (votingActivity.Voting.VotingData.UsesCustomAnswer) {
									color = (int)_template.genericColorSettings.VoteIconColorsMulti[_iconObject.iconobject.Value - 1];
								} else {
									color = (int)_template.genericColorSettings.VoteIconColorsParliament[_iconObject.iconobject.Value - 1];
								}


								// The bar sits on the bottom edge of the icon rectangle and grows
								// upward as it gets taller.
								Rectangle rect2 = new Rectangle(rect.Left, rect.Bottom - barHeight, rect.Width, barHeight);

								g.OSFillRect(GalmeTo.ExtensionsOSDrawingAndImages.ToOSColor(color), rect2);
							}
						};
						break;
					case EnumDragDropType.AllowedToVoteID:
						if (votingActivity != null)
							PaintWrappedText(g, votingActivity.Voting.VotingData.Name, _iconObject, _template);
						break;
					case EnumDragDropType.VoteIconValue:
						if (votingActivity != null)
						{
							// The same 1-based clamp as ParticipantsToCastAVote, also written back
							// into the icon object.
							if (_iconObject.iconobject.Value < 1)
								_iconObject.iconobject.Value = 1;

							// A vote button is enabled only when its answer exists and the
							// participant has voting rights. Otherwise it is disabled and, because
							// of the check below, draws neither image nor text.
							if (!(_iconObject.iconobject.Value > votingActivity.Voting.Answers.AnswerContainer.Count))
							{
								if (FormEasyConfConnect.MainLiveAudioVideoStream.VotingInfo.HasVotingRight)
									_iconObject.EnabledState = EnumControlButtonEnabledState.EnabledState;
								else
									_iconObject.EnabledState = EnumControlButtonEnabledState.DisabledInactiveState;
							} else
								_iconObject.EnabledState = EnumControlButtonEnabledState.DisabledInactiveState;

							if (_iconObject.EnabledState == EnumControlButtonEnabledState.EnabledState)
							{
								// The button matching CastedVoteIndex becomes active.
								// GetVoteButtonImage decides the image from VotingInfo, not from
								// this state.
								if (TemplateHandler.Instance.CastedVoteIndex == _iconObject.iconobject.Value)
									_iconObject.ActiveButtonState = EnumControlButtonActiveState.ActiveState;
								else
									_iconObject.ActiveButtonState = EnumControlButtonActiveState.PassiveState;

								AppKit.NSImage answerButtonImage = GetVoteButtonImage(_iconObject.iconobject.Value);

								if (answerButtonImage != null)
								{
									g.OSDrawImage(answerButtonImage, _iconObject.iconobject.GetRectangle(_template.Width, _template.Height, renderSize), 1f);
								}

								var answerText = votingActivity.Voting.Answers.AnswerContainer[_iconObject.iconobject.Value - 1].AnswerText;

								PaintText(g, answerText, _iconObject, _template);
							}
						};
						break;
					case EnumDragDropType.VoteValueLocationIcon:
						if (_iconObject.iconobject.Value < 1)
							_iconObject.iconobject.Value = 1;

						String message4 = "-";

						// The index is checked against the result container it is applied to.
						if (!(_iconObject.iconobject.Value > (votingActivity?.Voting.VotingResults.VotingTotalResults.VotingAnswerResults.VotingAnswerResultContainer.Count ?? 0)))
						{
							// The result count is painted only when Value is in range. Out of
							// range nothing is drawn, even though message4 starts as "-".
							message4 = votingActivity.Voting.VotingResults.VotingTotalResults.VotingAnswerResults.VotingAnswerResultContainer[_iconObject.iconobject.Value - 1].NumberOfCasts.ToString();

							PaintText(g, message4, _iconObject, _template);
						}
						break;
					case EnumDragDropType.VoteParticipantsIcon:
						break;
					case EnumDragDropType.ChatNotificationIcon:
						var notificationCount = GalmeTo.GlobalObjects.ChatNotificationCount;
						// The badge state follows the unread count, and GetButtonImage then picks
						// the active or passive image from that state. The count itself is painted
						// only when it is above zero.
						_iconObject.ActiveButtonState = notificationCount == 0 ? EnumControlButtonActiveState.PassiveState : EnumControlButtonActiveState.ActiveState;

						AppKit.NSImage answerButtonImage2 = GetButtonImage(_iconObject);
						if (answerButtonImage2 != null)
						{
							g.OSDrawImage(answerButtonImage2, _iconObject.iconobject.GetRectangle(_template.Width, _template.Height, renderSize));
						}
						if(notificationCount > 0)
							PaintText(g, notificationCount.ToString(), _iconObject, _template);
						break;

					case EnumDragDropType.ChairMan:
						Rectangle cmRect = _iconObject.iconobject.GetRectangle(_template.Width, _template.Height, renderSize);
						// Converts pixels to fractions of the render size. For example, X 480 on a
						// 1920-wide render gives 0.25, so the form can place the video at any
						// window size.
						mainVideoWindowPosition.X = (float)cmRect.X / (float)renderSize.Width;
						mainVideoWindowPosition.Y = (float)cmRect.Y / (float)renderSize.Height;
						mainVideoWindowPosition.Width = (float)cmRect.Width / (float)renderSize.Width;
						mainVideoWindowPosition.Height = (float)cmRect.Height / (float)renderSize.Height;
						break;
					case EnumDragDropType.Webcam:

						Rectangle wcRect = _iconObject.iconobject.GetRectangle(_template.Width, _template.Height, renderSize);
						webcamVideoWindowPosition.X = (float)wcRect.X / (float)renderSize.Width;
						webcamVideoWindowPosition.Y = (float)wcRect.Y / (float)renderSize.Height;
						webcamVideoWindowPosition.Width = (float)wcRect.Width / (float)renderSize.Width;
						webcamVideoWindowPosition.Height = (float)wcRect.Height / (float)renderSize.Height;
						break;
					case EnumDragDropType.OneOnOnevideo:
						Rectangle ooRect = _iconObject.iconobject.GetRectangle(_template.Width, _template.Height, renderSize);
						OneOnOneVideoWindowPosition.X = (float)ooRect.X / (float)renderSize.Width;
						OneOnOneVideoWindowPosition.Y = (float)ooRect.Y / (float)renderSize.Height;
						OneOnOneVideoWindowPosition.Width = (float)ooRect.Width / (float)renderSize.Width;
						OneOnOneVideoWindowPosition.Height = (float)ooRect.Height / (float)renderSize.Height;
						break;
					// ConferenceRoomPanoramic and the speaker-name types below draw nothing here.
					case EnumDragDropType.ConferenceRoomPanoramic:
						break;
					case EnumDragDropType.FreeText:
					case EnumDragDropType.SharedText:
						// The label text comes from TranslationHandler for this icon object, and
						// FreeText and SharedText share this path.
						PaintText(g, TranslationHandler.Get(_iconObject.iconobject), _iconObject, _template);
						break;
					case EnumDragDropType.CurrentSpeakerName:
					case EnumDragDropType.CurrentTlkSpeakerName:
						break;
					case EnumDragDropType.PanoramicName:
						String chairMan = FormEasyConfConnect.MainLiveAudioVideoStream.MeetingInfo.MeetingSubject;
						PaintWrappedText(g, chairMan, _iconObject, _template);
						break;
					case EnumDragDropType.CurrentAgendaItemSubject:
						// A null agenda title becomes an empty string. PaintWrappedText still sets
						// and resets the clip for it.
						String agenda = FormEasyConfConnect.MainLiveAudioVideoStream.AgendaInfo.Title ?? "";
						PaintWrappedText(g, agenda, _iconObject, _template);
						break;
					case EnumDragDropType.CurrentChairmanName:
						PaintText(g, FormEasyConfConnect.MainLiveAudioVideoStream.MeetingInfo.HostName ?? "", _iconObject, _template);
						break;
					case EnumDragDropType.Date:
						// Date and Time are read from the clock on each repaint, formatted with
						// the current culture's short patterns.
						PaintText(g, DateTime.Now.ToShortDateString(), _iconObject, _template);
						break;
					case EnumDragDropType.Time:
						PaintText(g, DateTime.Now.ToShortTimeString(), _iconObject, _template);
						break;
					case EnumDragDropType.CurrentParticipantName:
						String personname = FormEasyConfConnect.MainLiveAudioVideoStream.CurrentParticipant.Name;
						PaintText(g, personname, _iconObject, _template);
						break;
					case EnumDragDropType.ControlButton:
						// EnterMeeting is enabled only once the meeting is approved. A disabled
						// state makes PaintText draw the label with the disabled colour argument.
						if (_iconObject.iconobject.Action == EnumTouchControlAction.EnterMeeting)
						{
							if (FormEasyConfConnect.MainLiveAudioVideoStream.MeetingInfo.Approved)
								_iconObject.EnabledState = EnumControlButtonEnabledState.EnabledState;
							else
								_iconObject.EnabledState = EnumControlButtonEnabledState.DisabledInactiveState;
						}

						// Most actions below follow one pattern. The state picks the active or
						// inactive image and a fill colour. When the chosen image hash does not
						// resolve, the icon rectangle is filled with that colour. The label is
						// painted last so it sits on top.
						switch (_iconObject.iconobject.Action)
						{
							case EnumTouchControlAction.VoiceActive:
								AppKit.NSImage answerButtonImageVA = null;
								AppKit.NSColor buttonColorVA;
								var participantScreenShareStatus = FormEasyConfConnect.MainLiveAudioVideoStream?.CurrentParticipant?.ScreenShareStatus;
								// A null status, from a missing stream or participant through the
								// null-conditional chain, counts as active, just like any status
								// other than None.
								if (participantScreenShareStatus == null || participantScreenShareStatus != RequestStatus.None)
								{
									_iconObject.FontIsActive = true;
									buttonColorVA = ExtensionsOSDrawingAndImages.ToOSColor(_template.genericColorSettings.AciveMicColor);
									answerButtonImageVA = ImageHandler.GetImageByHash(_iconObject.iconobject.IconActiveImageHash) as AppKit.NSImage;
								}
								else
								{
									_iconObject.FontIsActive = false;
									buttonColorVA = ExtensionsOSDrawingAndImages.ToOSColor(Color.DimGray);
									answerButtonImageVA = ImageHandler.GetImageByHash(_iconObject.iconobject.IconImageHash) as AppKit.NSImage;
								}

								// Here the check after the fill is a separate if rather than an
								// else, so after a colour fill the inactive image is still fitted
								// and drawn over it.
								if (answerButtonImageVA == null) {
									g.OSFillRect(buttonColorVA, _iconObject.iconobject.GetRectangle(_template.Width, _template.Height, renderSize));
									answerButtonImageVA = ImageHandler.GetImageByHash(_iconObject.iconobject.IconImageHash) as AppKit.NSImage;
								}
								if (answerButtonImageVA != null) {
									// The image is fitted into the icon rectangle from its own
									// width and height before drawing.
									var rectVA = BoxPictureHelper.FitImageToRectangle((float)answerButtonImageVA.OSWidth(), (float)answerButtonImageVA.OSHeight(), _iconObject.iconobject.GetRectangle(_template.Width, _template.Height, renderSize));

									g.OSDrawImage(answerButtonImageVA, new Rectangle(rectVA.X, rectVA.Y, rectVA.Width, rectVA.Height));
								}
								PaintText(g, TranslationHandler.Get(_iconObject.iconobject), _iconObject, _template);
								break;
							case EnumTouchControlAction.VideoActive:
								AppKit.NSImage answerButtonImageWC = null;
								AppKit.NSColor buttonColorWC;
								// VideoActive shows the active image and colour while the main
								// form's MuteWebcam is set. In the else branch below, an available
								// image is fitted and drawn; otherwise only the colour fill
								// appears.
								if (FormEasyConfConnect.main.MuteWebcam)
								{
									_iconObject.FontIsActive = true;
									buttonColorWC = ExtensionsOSDrawingAndImages.ToOSColor(_template.genericColorSettings.AciveMicColor);
									answerButtonImageWC = ImageHandler.GetImageByHash(_iconObject.iconobject.IconActiveImageHash) as AppKit.NSImage;
								}
								else
								{
									_iconObject.FontIsActive = false;
									buttonColorWC = ExtensionsOSDrawingAndImages.ToOSColor(Color.DimGray);
									answerButtonImageWC = ImageHandler.GetImageByHash(_iconObject.iconobject.IconImageHash) as AppKit.NSImage;
								}

								if (answerButtonImageWC == null) {
									g.OSFillRect(buttonColorWC, _iconObject.iconobject.GetRectangle(_template.Width, _template.Height, renderSize));
									answerButtonImageWC = ImageHandler.GetImageByHash(_iconObject.iconobject.IconImageHash) as AppKit.NSImage;
								}
								else
								{
									var rectWC = BoxPictureHelper.FitImageToRectangle((float)answerButtonImageWC.OSWidth(), (float)answerButtonImageWC.OSHeight(), _iconObject.iconobject.GetRectangle(_template.Width, _template.Height, renderSize));

									g.OSDrawImage(answerButtonImageWC, new Rectangle(rectWC.X, rectWC.Y, rectWC.Width, rectWC.Height));
								}
								PaintText(g, TranslationHandler.Get(_iconObject.iconobject), _iconObject, _template);
								break;
							case EnumTouchControlAction.MuteSpeaker:
								AppKit.NSImage answerButtonImageMS = null;
								AppKit.NSColor buttonColorMS;
								// MuteSpeaker is active while the audio input device is disabled.
								if (!ConnectAllAudioControl.inputDeviceEnabled)
								{
									_iconObject.FontIsActive = true;
									buttonColorMS = ExtensionsOSDrawingAndImages.ToOSColor(_template.genericColorSettings.AciveMicColor);
									answerButtonImageMS = ImageHandler.GetImageByHash(_iconObject.iconobject.IconActiveImageHash) as AppKit.NSImage;
								}
								else
								{
									_iconObject.FontIsActive = false;
									buttonColorMS = ExtensionsOSDrawingAndImages.ToOSColor(Color.DimGray);
									answerButtonImageMS = ImageHandler.GetImageByHash(_iconObject.iconobject.IconImageHash) as AppKit.NSImage;
								}

								if (answerButtonImageMS == null) {
									g.OSFillRect(buttonColorMS,	_iconObject.iconobject.GetRectangle(_template.Width, _template.Height, renderSize));
									answerButtonImageMS = ImageHandler.GetImageByHash(_iconObject.iconobject.IconImageHash) as AppKit.NSImage;
								}
								else
								{
									var rectMS = BoxPictureHelper.FitImageToRectangle((float)answerButtonImageMS.OSWidth(), (float)answerButtonImageMS.OSHeight(), _iconObject.iconobject.GetRectangle(_template.Width, _template.Height, renderSize));

									g.OSDrawImage(answerButtonImageMS, new Rectangle(rectMS.X, rectMS.Y, rectMS.Width, rectMS.Height));
								}
								PaintText(g, TranslationHandler.Get(_iconObject.iconobject), _iconObject, _template);
								break;
							case EnumTouchControlAction.RaiseHand:
								AppKit.NSImage answerButtonImageRH = null;
								AppKit.NSColor buttonColorRH;
								// The fill colour is DimGray in both states, so only the image and
								// the font state follow the raised-hand flag.
								if (FormEasyConfConnect.MainLiveAudioVideoStream.CurrentParticipant.RaiseHandStatus)
								{
									_iconObject.FontIsActive = true;
									buttonColorRH = ExtensionsOSDrawingAndImages.ToOSColor(Color.DimGray);
									answerButtonImageRH = ImageHandler.GetImageByHash(_iconObject.iconobject.IconActiveImageHash) as AppKit.NSImage;
								}
								else
								{
									_iconObject.FontIsActive = false;
									buttonColorRH = ExtensionsOSDrawingAndImages.ToOSColor(Color.DimGray);
									answerButtonImageRH = ImageHandler.GetImageByHash(_iconObject.iconobject.IconImageHash) as AppKit.NSImage;
								}

								if (answerButtonImageRH == null) {
									g.OSFillRect(buttonColorRH, _iconObject.iconobject.GetRectangle(_template.Width, _template.Height, renderSize));
									answerButtonImageRH = ImageHandler.GetImageByHash(_iconObject.iconobject.IconImageHash) as AppKit.NSImage;
								}
								else
								{
									var rectRH = BoxPictureHelper.FitImageToRectangle((float)answerButtonImageRH.OSWidth(), (float)answerButtonImageRH.OSHeight(), _iconObject.iconobject.GetRectangle(_template.Width, _template.Height, renderSize));

									g.OSDrawImage(answerButtonImageRH, new Rectangle(rectRH.X, rectRH.Y, rectRH.Width, rectRH.Height));
								}
								PaintText(g, TranslationHandler.Get(_iconObject.iconobject), _iconObject, _template);
								break;
							case EnumTouchControlAction.MuteMyMic:
								AppKit.NSImage answerButtonImageSM = null;
								AppKit.NSColor buttonColorSM;
								var opacity = 1f;
								// The button is re-enabled on every pass, so the disabled state
								// set below lasts only while its conditions hold.
								_iconObject.EnabledState = EnumControlButtonEnabledState.EnabledState;

								if (FormEasyConfConnect.MainLiveAudioVideoStream.oneToOneCall.SourceMicActive)
								{
									_iconObject.FontIsActive = true;
									buttonColorSM = ExtensionsOSDrawingAndImages.ToOSColor(Color.DimGray);
									answerButtonImageSM = ImageHandler.GetImageByHash(_iconObject.iconobject.IconActiveImageHash) as AppKit.NSImage;
								}
								else
								{
									_iconObject.FontIsActive = false;
									answerButtonImageSM = ImageHandler.GetImageByHash(_iconObject.iconobject.IconImageHash) as AppKit.NSImage;
									// When the source mic is off, a non-technician in a connected
									// one-to-one call gets a disabled button. It has a
									// half-transparent grey fill (alpha 128) and 0.25 image
									// opacity.
									if (!FormEasyConfConnect.MainLiveAudioVideoStream.CurrentParticipant.Istechnician
									    && FormEasyConfConnect.MainLiveAudioVideoStream.oneToOneCall.state == ConnectionState.Connected)
									{
										buttonColorSM = ExtensionsOSDrawingAndImages.ToOSColor(Color.FromArgb(128, 128, 128, 128));
										opacity = 0.25f;
										_iconObject.EnabledState = EnumControlButtonEnabledState.DisabledInactiveState;
									}
									else
									{
										buttonColorSM = ExtensionsOSDrawingAndImages.ToOSColor(Color.DimGray);
									}
								}

								if (answerButtonImageSM == null) {
									g.OSFillRect(buttonColorSM, _iconObject.iconobject.GetRectangle(_template.Width, _template.Height, renderSize));
									answerButtonImageSM = ImageHandler.GetImageByHash(_iconObject.iconobject.IconImageHash) as AppKit.NSImage;
								}
								else
								{
									var rectSM = BoxPictureHelper.FitImageToRectangle((float)answerButtonImageSM.OSWidth(), (float)answerButtonImageSM.OSHeight(), _iconObject.iconobject.GetRectangle(_template.Width, _template.Height, renderSize));

									// The opacity applies only when the image is drawn. The
									// colour-fill path carries its own alpha instead.
									g.OSDrawImage(answerButtonImageSM, new Rectangle(rectSM.X, rectSM.Y, rectSM.Width, rectSM.Height), opacity);
								}
								PaintText(g, TranslationHandler.Get(_iconObject.iconobject), _iconObject, _template);
								break;
							case EnumTouchControlAction.ToggleCurrentSeatMic:
								var toggleMicSettings = _iconObject.iconobject.ToggleCurrentSeatMicSettings;
								AppKit.NSImage answerButtonImageTMC = null;
								AppKit.NSColor buttonColorTMC;

								// The mic state is checked in order: active channel, then pending
								// request, then off. Without ToggleCurrentSeatMicSettings no state
								// image is looked up and the state colour is filled instead.
								if (FormEasyConfConnect.MainLiveAudioVideoStream.StreamChannel.LastActive)
								{
									if (toggleMicSettings != null) {
										answerButtonImageTMC = ImageHandler.GetImageByHash(toggleMicSettings.IconMicrophoneOnHash) as AppKit.NSImage;
									}
									buttonColorTMC = ExtensionsOSDrawingAndImages.ToOSColor(_template.genericColorSettings.AciveMicColor);
								} else if (FormEasyConfConnect.MainLiveAudioVideoStream.CurrentParticipant.MicrophoneStatus == RequestStatus.Requested) {
									if (toggleMicSettings != null) {
										answerButtonImageTMC = ImageHandler.GetImageByHash(toggleMicSettings.IconMicrophoneInRequestHash) as AppKit.NSImage;
									}
									buttonColorTMC = ExtensionsOSDrawingAndImages.ToOSColor(_template.genericColorSettings.ActiveRequestColor);
								} else {
									if (toggleMicSettings != null) {
										answerButtonImageTMC = ImageHandler.GetImageByHash(toggleMicSettings.IconMicrophoneOffHash) as AppKit.NSImage;
									}
									buttonColorTMC = ExtensionsOSDrawingAndImages.ToOSColor(Color.DimGray);
								}

								if (answerButtonImageTMC != null) {
									g.OSDrawImage(answerButtonImageTMC, _iconObject.iconobject.GetRectangle(_template.Width, _template.Height, renderSize));
								} else {
									g.OSFillRect(buttonColorTMC, _iconObject.iconobject.GetRectangle(_template.Width, _template.Height, renderSize));
								}

								// The icon's own image is fitted and drawn over the state image or
								// fill, whichever was drawn.
								var answerButtonImageI = ImageHandler.GetImageByHash(_iconObject.iconobject.IconImageHash) as AppKit.NSImage;

								if (answerButtonImageI != null) {
									var rectI = BoxPictureHelper.FitImageToRectangle((float)answerButtonImageI.OSWidth(), (float)answerButtonImageI.OSHeight(), _iconObject.iconobject.GetRectangle(_template.Width, _template.Height, renderSize));

									g.OSDrawImage(answerButtonImageI, new Rectangle(rectI.X, rectI.Y, rectI.Width, rectI.Height));
								}

								PaintText(g, TranslationHandler.Get(_iconObject.iconobject), _iconObject, _template);
								break;
							default:
								// Other actions get a one-pass highlight from CheckHighlight
								// before their image is chosen from the resulting state.
								CheckHighlight(_iconObject);
								AppKit.NSImage answerButtonImage = GetButtonImage(_iconObject);
								if (answerButtonImage != null)
								{
									g.OSDrawImage(answerButtonImage, _iconObject.iconobject.GetRectangle(_template.Width, _template.Height, renderSize));
								}

								PaintText(g, TranslationHandler.Get(_iconObject.iconobject), _iconObject, _template);
								break;
						}
						break;
					case EnumDragDropType.OverlayLayoutSwitch:
						// Uses whatever ActiveButtonState the pair already holds, because this
						// case does not change it.
						AppKit.NSImage answerButtonImageOL = GetButtonImage(_iconObject);
						if (answerButtonImageOL != null)
						{
							g.OSDrawImage(answerButtonImageOL, _iconObject.iconobject.GetRectangle(_template.Width, _template.Height, renderSize));
						}

						PaintText(g, TranslationHandler.Get(_iconObject.iconobject), _iconObject, _template);
						break;
				}
			}
		}

		

		/// <summary>
		/// Gives a button exactly one highlighted pass. When RunOnce is set, the flag is cleared,
		/// the pair is made active and a repaint is requested, so the next pass finds RunOnce false
		/// and draws it passive. For example, pass 1 is active and requests a repaint, and pass 2
		/// is passive.
		/// </summary>
		private void CheckHighlight(ClassIconObjectPair _iconObject)
		{
			if (_iconObject.RunOnce)
			{
				_iconObject.RunOnce = false;
				_iconObject.ActiveButtonState = EnumControlButtonActiveState.ActiveState;
				_iconObject.FontIsActive = true;
				TemplateHandler.Instance.UpdateScreen();
			}
			else
			{
				_iconObject.ActiveButtonState = EnumControlButtonActiveState.PassiveState;
				_iconObject.FontIsActive = false;
			}
		}


		/// <summary>
		/// Picks the image for a vote button. The per-answer image is used only when
		/// MyVotedAnswerID is 254 or equals this answer's ID; otherwise the generic touch icon is
		/// used.
		/// </summary>
		AppKit.NSImage GetVoteButtonImage(int answerID)
		{
			var votingInfo = FormEasyConfConnect.MainLiveAudioVideoStream.VotingInfo;
			// If no answer has this ID, IndexOf(null) yields -1, and the generic touch icon is used.
			var index = votingInfo.Answers.IndexOf(votingInfo.Answers.Find(a => a.ID == answerID));
			var showCasts = votingInfo.MyVotedAnswerID == 254;
			var iamAnswer = votingInfo.MyVotedAnswerID == answerID;
			var arr = _template.TouchIconVotingAnswerHash;

			// Custom-answer votings read the multivote hash array instead of the voting-answer
			// array.
			if (votingInfo.UsesCustomAnswers) 
				arr = _template.TouchIconMultivoteAnswerHash;

			if (showCasts || iamAnswer)
			{
				// With more than 6 answers the first array entry is always used. For example, with
				// 4 answers, the answer at list position 2 uses arr[2], while with 8 answers every
				// button uses arr[0].
				var i = votingInfo.Answers.Count > 6 ? 0 : index;
				if (i < 0)
					return ImageHandler.GetImageByHash(_template.TouchIconImageHash) as AppKit.NSImage;
				return ImageHandler.GetImageByHash(arr[i]) as AppKit.NSImage;
			}
			else {
				return ImageHandler.GetImageByHash(_template.TouchIconImageHash) as AppKit.NSImage;
			}
		}

		/// <summary>
		/// Instance shortcut that applies the current template's default hashes.
		/// </summary>
		internal AppKit.NSImage GetButtonImage(ClassIconObjectPair _iconObject)
		{
			return GetButtonImage(_iconObject, _template);
		}

		/// <summary>
		/// Maps the button state to an image hash. The icon's own hash is preferred and the
		/// template's touch default is used when it is null. Hidden and any unlisted state pass
		/// null to GetImageByHash. Because the result is cast with as, callers get null for
		/// anything that is not an NSImage, and they check for that before drawing.
		/// </summary>
		internal static AppKit.NSImage GetButtonImage(ClassIconObjectPair _iconObject, ClassTemplateLayout template)
		{
			byte[] img;
			switch (_iconObject.ActiveButtonState)
			{
				case EnumControlButtonActiveState.HiddenState:
					img = null;
					break;
				case EnumControlButtonActiveState.PassiveState:
					img = _iconObject.iconobject.IconImageHash ?? template.TouchInactiveHash;
					break;
				case EnumControlButtonActiveState.ActiveState:
					img = _iconObject.iconobject.IconActiveImageHash ??  template.TouchActiveHash;
					break;
				default:
					img = null;
					break;
			}

			return ImageHandler.GetImageByHash(img) as AppKit.NSImage;
		}

		/// <summary>
		/// Draws text wrapped inside the icon rectangle. The clip keeps long text from spilling
		/// outside the rectangle and is reset afterwards. Unlike PaintText, it does not skip empty
		/// text or hidden buttons and has no try/catch.
		/// </summary>
		internal static void PaintWrappedText(CoreGraphics.CGContext g, String name, ClassIconObjectPair _iconObject, ClassTemplateLayout template)
		{
			Rectangle textRect = _iconObject.iconobject.GetRectangle(template.Width, template.Height, TemplateHandler.Instance.RenderSize);

			g.OSSetClip(textRect);

			// The active font set is used only when the pair is in font-active state and the icon
			// enables the active font. Otherwise the normal label font is used.
			if(_iconObject.FontIsActive && _iconObject.iconobject.UseActiveFont)
				ImageHandler.OSDrawWrappedText(g, name, textRect, _iconObject.iconobject.ActiveLabelFontGlow, ExtensionsOSDrawingAndImages.ToOSColor(_iconObject.iconobject.ActiveLabelColor), _iconObject.iconobject.ActiveLabelFontName, (int)_iconObject.iconobject.ActiveLabelFontSize, _iconObject.iconobject.ActiveLabelFontStyle, _iconObject.iconobject.TextAllignment);
			else
				ImageHandler.OSDrawWrappedText(g, name, textRect, _iconObject.iconobject.LabelFontGlow, ExtensionsOSDrawingAndImages.ToOSColor(_iconObject.iconobject.LabelColor), _iconObject.iconobject.LabelFontName, (int)_iconObject.iconobject.LabelFontSize, _iconObject.iconobject.LabelFontStyle, _iconObject.iconobject.TextAllignment);

			g.OSResetClip();
		}

		internal static void PaintText(CoreGraphics.CGContext g, string name, ClassIconObjectPair _iconObject, ClassTemplateLayout template)
		{
			// Null, whitespace-only text and hidden buttons draw nothing.
			if (name == null || name.Trim() == "" || _iconObject.ActiveButtonState == EnumControlButtonActiveState.HiddenState)
				return;

			Size renderSize = TemplateHandler.Instance.RenderSize;
			// Any exception while laying out or drawing is logged with its stack trace and
			// swallowed, so one bad label does not end the drawing pass.
			try
			{
				EnumAllignment allignment = _iconObject.iconobject.TextAllignment;
				int angle = _iconObject.iconobject.LabelFontAngle;
				int fontSize;
				int glow;
				int color;
				string fontName;
				string fontStyle;
				if (_iconObject.FontIsActive && _iconObject.iconobject.UseActiveFont)
				{
					fontSize = (int)_iconObject.iconobject.ActiveLabelFontSize;
					glow = (int)_iconObject.iconobject.ActiveLabelFontGlow;
					color = _iconObject.iconobject.ActiveLabelColor;
					fontName = _iconObject.iconobject.ActiveLabelFontName;
					fontStyle = _iconObject.iconobject.ActiveLabelFontStyle;
				}
				else
				{
					fontSize = (int)_iconObject.iconobject.LabelFontSize;
					glow = (int)_iconObject.iconobject.LabelFontGlow;
					color = _iconObject.iconobject.LabelColor;
					fontName = _iconObject.iconobject.LabelFontName;
					fontStyle = _iconObject.iconobject.LabelFontStyle;
				}

				// The label width defaults to the full template width, can be replaced by
				// MaxLabelWidth, and is capped by the icon rectangle in the default case below.
				int width = template.Width;
				if (_iconObject.iconobject.UseMaxLabelWidth)
					width = _iconObject.iconobject.MaxLabelWidth;

				// Font sizes below 2 are treated as no label.
				if (fontSize < 2)
					return;

				AppKit.NSColor brush;
				// Disabled buttons pass 75 as the second ToOSColor argument; all other states pass
				// -1.
				if (_iconObject.EnabledState == EnumControlButtonEnabledState.DisabledInactiveState) {
					brush = ExtensionsOSDrawingAndImages.ToOSColor(color, 75);
				} else 
					brush = ExtensionsOSDrawingAndImages.ToOSColor(color, -1);

				int x;
				int y;
				// The listed types are positioned from the icon's LabelX and LabelY adjusted for
				// anchors. Every other type starts at the top-left corner of its scaled icon
				// rectangle.
				switch (_iconObject.iconobject.type)
				{
					case EnumDragDropType.ViewCurrentVotingTitle:
					case EnumDragDropType.VotingAnswerIcon:
					case EnumDragDropType.CurrentChairmanName:
					case EnumDragDropType.CurrentSpeakerName:
					case EnumDragDropType.CurrentTlkSpeakerName:
					case EnumDragDropType.ParticipantsPresentWitVote:
					case EnumDragDropType.ParticipantsPresentWithoutVote:
					case EnumDragDropType.CastedVoteForAnswerNumber:
					case EnumDragDropType.ViewHasCastedVote:
					case EnumDragDropType.SelectedVoteIcon:
					case EnumDragDropType.VotingAnswerResult:
					case EnumDragDropType.VoteIconValue:
					case EnumDragDropType.VoteValueLocationIcon:
					case EnumDragDropType.ChatNotificationIcon:
					case EnumDragDropType.SharedText:
					case EnumDragDropType.Date:
					case EnumDragDropType.Time:
					case EnumDragDropType.CurrentParticipantName:
					case EnumDragDropType.ParticipantsVotedCount:
					case EnumDragDropType.VotingQuorum:
					case EnumDragDropType.VotingMajority:
					case EnumDragDropType.OverlayLayoutSwitch:
					case EnumDragDropType.ControlButton:
					case EnumDragDropType.ConnectionStatus:
					case EnumDragDropType.ParticipantsPresentCount:
					case EnumDragDropType.MeetingRoomName:
					case EnumDragDropType.MeetingDescription:
					case EnumDragDropType.WaitingMessage:
						x = _iconObject.iconobject.LabelX;
						// Anchored right but not left, the label follows the right edge. For
						// example, with a 1280-wide template on a 1920-wide render, LabelX 1200
						// becomes 1840. Anchored on both sides or only left, x stays unchanged.
						if (((int)_iconObject.iconobject.Anchors & (int)AnchorStyles.Right) > 0)
						{
							if (((int)_iconObject.iconobject.Anchors & (int)AnchorStyles.Left) > 0) {
							} else {
								x += renderSize.Width - template.Width;
							}
						}
						y =  _iconObject.iconobject.LabelY;
						// The same rule applies vertically: bottom without top adds the
						// render-to-template height difference to y.
						if (((int)_iconObject.iconobject.Anchors & (int)AnchorStyles.Bottom) > 0)
						{
							if (((int)_iconObject.iconobject.Anchors & (int)AnchorStyles.Top) > 0) {
							} else {
								y += renderSize.Height - template.Height;
							}
						}
						break;
					default:
						Rectangle rect = _iconObject.iconobject.GetRectangle(template.Width, template.Height, renderSize);
						x = rect.Left;
						y = rect.Top;
						// The label width is capped at the icon rectangle's width, so text placed
						// here never exceeds its box width.
						width = Math.Min(width, rect.Width);
						break;
				}



				ImageHandler.OSDrawText(g, name, x, y, width, glow, brush, fontName, fontSize, fontStyle, allignment, angle);
			}
			catch (Exception ex)
			{
                Console.WriteLine("Textpainter problem:" + ex.StackTrace);
			}
		}
	}
}
