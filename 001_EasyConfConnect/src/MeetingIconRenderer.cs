/*
 * Paints each template icon of the meeting screen from live meeting, voting and device state, and
 * collects screen areas for the video views. A painting pass calls StartDrawing, then
 * DrawIconObject once per icon, then EndDrawing. StartDrawing clears four normalised areas, the
 * matching DrawIconObject cases fill them, and EndDrawing hands them to the main form.
 * DrawIconObject picks what to draw from the icon type, and for plain icons from the touch action
 * as well. It draws through GetIconImage, DrawLabel and DrawText, which all lay out against the
 * template set by SetCurrentTemplate. Some cases also write enabled, active and font state back
 * onto the icon pair, and later helpers read that state.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using EasyConfConnect;
using EasyConfConnectLibV2.Net.Models;
using EasyConfConnectLibV2.Net.Models.Api;
using GalmeTo;
using NameSpaceMeetingPresenter;
using NameSpaceSynopticEditor;
using GlobalSharedDataLib.GalmeTo.Models.Enums;
using GlobalObjects = EasyConfConnectLibV2.Net.Models.GlobalObjects;

internal sealed class MeetingIconRenderer : IClassIconObjectPainter
{
    /// <summary>
    /// Layout that every drawing call scales against. It comes from SetCurrentTemplate and must be
    /// set before the first DrawIconObject, because nearly every case reads its Width and Height.
    /// </summary>
    private ClassTemplateLayout CurrentTemplate;


    /// <summary>
    /// Stores the template used by later drawing calls. A null template is still stored after a
    /// console line, so the next DrawIconObject will fail wherever it reads the template.
    /// </summary>
    public void SetCurrentTemplate(ClassTemplateLayout t)
    {
        if (t == null)
            Console.WriteLine("H");

        // The template is replaced outright, and calls that follow use the new one at once.
        this.CurrentTemplate = t;
    }

    /// <summary>
    /// Normalised (0..1) areas are collected during DrawIconObject and handed to the form by
    /// EndDrawing. An area whose icon is not painted stays Empty.
    /// </summary>
    private RectangleF touchpadrectangel = RectangleF.Empty;
    /// <summary>
    /// Filled by the EnumDragDropClosingTimeColor case and passed to SetWebcamVideoWindowsPosition.
    /// </summary>
    private RectangleF touchpadrectangel2 = RectangleF.Empty;
    /// <summary>
    /// Filled by the EnumDragDropInfoTouchpadColor case and passed to SetOneOnOnePosition.
    /// </summary>
    private RectangleF touchpadrectangel3 = RectangleF.Empty;
    /// <summary>
    /// Filled by the EnumDragDropTouchControlPadEdit case and passed to SetVideoBounds.
    /// </summary>
    private RectangleF TouchPadEditRectangle = RectangleF.Empty;


    /// <summary>
    /// Clears all four areas. An area is only non-empty again after a DrawIconObject call reaches its
    /// icon type.
    /// </summary>
    public void StartDrawing()
    {
        // Resetting here means a template that no longer has a given icon type sends Empty for
        // that area, not the area from an earlier pass.
        this.touchpadrectangel = RectangleF.Empty;
        this.TouchPadEditRectangle = RectangleF.Empty;

        this.touchpadrectangel2 = RectangleF.Empty;
        this.touchpadrectangel3 = RectangleF.Empty;
    }

    /// <summary>
    /// Sends the video, content, participant and edit areas to the form as they stand. Any area not
    /// filled since StartDrawing is sent as Empty.
    /// </summary>
    public void EndDrawing()
    {
        // Each call runs even for Empty areas, so the form sees every area once per pass, whether
        // or not it was filled.
        EasyConfConnect.FormEasyConfConnect.main.SetMainVideoWindowsPosition(this.touchpadrectangel);
        EasyConfConnect.FormEasyConfConnect.main.SetWebcamVideoWindowsPosition(this.touchpadrectangel2);
        EasyConfConnect.FormEasyConfConnect.main.SetOneOnOnePosition(this.touchpadrectangel3);
        EasyConfConnect.FormEasyConfConnect.main.SetVideoBounds(this.TouchPadEditRectangle);
    }






    /// <summary>
    /// Draws one icon of the current template. Control falls through three gates: no stream
    /// channel, a hidden vote icon, and an icon pair that renders itself. After those gates, a
    /// switch on the icon type either draws directly, only stores a normalised area, or draws
    /// nothing. Several cases also change the pair's EnabledState, ActiveButtonState or
    /// FontIsActive, and DrawText and GetIconImage read those values.
    /// </summary>
    public void DrawIconObject(Graphics g, ClassIconObjectPair so)
    {
        // Without a stream channel nothing is drawn, because most cases below read identity,
        // approval or participant data through this channel.
        if (EasyConfConnect.FormEasyConfConnect.MainLiveAudioVideoStream.StreamChannel == null)
            return;

        // activity is null when initialMeetingConditions is null. Each voting case below checks
        // it, either with an explicit test or with a lifted comparison.
        GlobalSharedDataLib.GalmeTo.Models.VotingActivity activity = EasyConfConnect.FormEasyConfConnect.MainLiveAudioVideoStream.StreamChannel.myIdentity.initialMeetingConditions?.votingActivity;

        // The actual render size. GetRectangle uses it together with the template size to place
        // icons, and the area cases divide by it to normalise.
        Size screensize = TemplateHandler.Instance.RenderSize;




        // Icons tagged "vote" are skipped entirely unless the channel shows manage buttons.
        // Because of the early return, no area, state or text is produced for them.
        if (so.iconobject.TagVisibility.Contains("vote") && !EasyConfConnect.FormEasyConfConnect.MainLiveAudioVideoStream.StreamChannel.ShowManageButtons)
            return;
        // An icon pair that is also an IconObjectBase draws itself with the current template, and
        // the type switch is bypassed for it.
        IconObjectBase iconObjectBase = so as IconObjectBase;
        if (iconObjectBase != null)
        {
            iconObjectBase.Render(null, new System.Runtime.InteropServices.GCHandle(), null, g, CurrentTemplate);
            return;
        }


        switch (so.iconobject.type)
        {
            // A generic button draws the image chosen by its current ActiveButtonState, then its
            // translated name.
            case EnumDragDropType.EnumDragDropButton:
                {
                    Image xImage = GetIconImage(so);
                    if (xImage != null)
                        GraphicsHelper.DrawTransparentImage(g, xImage, so.iconobject.GetRectangle(CurrentTemplate.Width, CurrentTemplate.Height, screensize), 1);

                    DrawText(g, Localization.TranslateIconName(so.iconobject), so, CurrentTemplate);
                }
                break;
            // These icon types are not painted by this renderer at all. Their labels can still be
            // drawn elsewhere, since DrawText lists them.
            case EnumDragDropType.EnumDragDropStopCamPositionIcon:
            case EnumDragDropType.EnumDragDropPinnedVideoIcon:
            case EnumDragDropType.EnumDragDropAllVideosIcon:
            case EnumDragDropType.EnumDragDropIconPositionMic:
                break;
            // Plus button for the translation channel. It is dimmed to 0.35 opacity only when it
            // is pinned to a channel-number icon and the channel number has reached
            // AmountOfTranslationChannels. For example, with 3 channels and ChannelNumber 3, the
            // button is drawn at 0.35.
            case EnumDragDropType.EnumDragDropTranslationChannel:
                {
                    Image xImage = TextRenderer.LoadImage(CurrentTemplate.IconPlusHash);
                    if (xImage != null)
                    {
                        Single ImageAlfa = 1;
                        // PinnedObject may be null. The null-conditional then yields null, which
                        // is not equal to the channel-number type, so the image stays fully
                        // opaque.
                        if (so.PinnedObject?.iconobject.type == EnumDragDropType.EnumDragDropTranslationChannelNumber)
                            if (GlobalObjects.topSettings.applicationSettings.ChannelNumber >= GlobalObjects.AmountOfTranslationChannels)
                                ImageAlfa = .35f;

                        GraphicsHelper.DrawTransparentImage(g, xImage, so.iconobject.GetRectangle(CurrentTemplate.Width, CurrentTemplate.Height, screensize), ImageAlfa);
                    }
                    break;
                }

            // Minus button for the translation channel. It is dimmed only when pinned to a
            // channel-number icon while ChannelNumber is 0, which is the lowest value this screen
            // shows.
            case EnumDragDropType.EnumDragDropTranslationChannelMinus:
                {
                    Image xImage = TextRenderer.LoadImage(CurrentTemplate.IconMinusHash);
                    if (xImage != null)
                    {
                        Single ImageAlfa = 1;
                        if (so.PinnedObject?.iconobject.type == EnumDragDropType.EnumDragDropTranslationChannelNumber)
                            if (GlobalObjects.topSettings.applicationSettings.ChannelNumber == 0)
                                ImageAlfa = .35f;

                        GraphicsHelper.DrawTransparentImage(g, xImage, so.iconobject.GetRectangle(CurrentTemplate.Width, CurrentTemplate.Height, screensize), ImageAlfa);
                    }
                    break;
                }

            // Channel 0 shows the fixed text "o'clock". Any other channel appends its number, so
            // ChannelNumber 2 gives "OClock2". The text goes to DrawText as it stands, with no
            // translation step here.
            case EnumDragDropType.EnumDragDropTranslationChannelNumber:
                {
                    String temptext = "o'clock";
                    if (GlobalObjects.topSettings.applicationSettings.ChannelNumber != 0)
                        temptext = "OClock" + GlobalObjects.topSettings.applicationSettings.ChannelNumber.ToString();

                    DrawText(g, temptext, so, CurrentTemplate);
                }


                break;
            // Majority and quorum texts come straight from the vote's total results. With no
            // activity nothing is drawn, and the label keeps whatever the surface already shows.
            case EnumDragDropType.EnumDragDropMultiVoteMajorityText:
                if (activity != null)
                {
                    DrawText(g, activity.Voting.VotingResults.VotingTotalResults.MajorityText, so, CurrentTemplate);
                }
                break;
            case EnumDragDropType.EnumDragDropMultiVoteQuorumText:
                if (activity != null)
                {
                    DrawText(g, activity.Voting.VotingResults.VotingTotalResults.QuorumText, so, CurrentTemplate);
                }
                break;
            // Builds a status line that starts with the icon type name and a newline, then adds a
            // message. The whole string, prefix included, is the key passed to TranslateKey.
            case EnumDragDropType.EnumDragDropVoting:
                {
                    String text = string.Format("{0}", so.iconobject.type.ToString() + "\n");
                    if (EasyConfConnect.FormEasyConfConnect.MainLiveAudioVideoStream.MeetingInfo.Approved == true)
                    {
                        // An approved identity that is waiting for the host gets a separate
                        // message from one that is simply allowed in.
                        if (EasyConfConnect.FormEasyConfConnect.MainLiveAudioVideoStream.StreamChannel.myIdentity.reason == RejectedReason.hostWaiting)
                            text = Localization.TranslateKey(text + "Access given - wait for host" + "\n");
                        else
                            text = Localization.TranslateKey(text + "Access allowed" + "\n");
                    }
                    else
                    {

                        // Four or more failed connection attempts replace the rejection reason
                        // with a connection message. Three or fewer still show the stream's
                        // RejectedReason.
                        if (EasyConfConnect.FormEasyConfConnect.MainLiveAudioVideoStream.StreamChannel.ConnectionFailCount > 3)
                            text = Localization.TranslateKey(text + "Problem with connection");
                        else
                            text = Localization.TranslateKey(text + "" + EasyConfConnect.FormEasyConfConnect.MainLiveAudioVideoStream.RejectedReason + "");
                    }

                    // The host name is substituted after translation, so translated texts can keep
                    // the {HostName} placeholder wherever their language puts it.
                    if (text.Contains("{HostName}"))
                        text = text.Replace("{HostName}", EasyConfConnect.FormEasyConfConnect.MainLiveAudioVideoStream.MeetingInfo.HostName);

                    DrawText(g, text, so, CurrentTemplate);
                }


                break;
            // When there is no activity, a lone newline is passed. DrawText trims it to empty and
            // returns, so the label draws nothing.
            case EnumDragDropType.EnumDragDropMultiVoteTotalCastsText:

                if (activity != null)
                {
                    DrawText(g, activity.Voting.VotingResults.VotingTotalResults.TotalCastedVotes.ToString(), so, CurrentTemplate);
                }
                else
                    DrawText(g, "\n", so, CurrentTemplate);

                break;
            // Count of authorised present participants who have not voted yet. A result that
            // converts to an empty string is shown as "All have voted".
            case EnumDragDropType.EnumDragDropMultiVoteNumberOfVotersWithoutVoteText:

                if (activity != null)
                {
                    String holdtext = activity.Voting.VotingResults.VotingTotalResults.NumberOfAuthorizedPresentParticipantsWithoutVote.ToString();
                    if (holdtext == string.Empty)
                        holdtext = "All have voted";

                    DrawText(g, holdtext, so, CurrentTemplate);
                }

                break;
            // Shows the answer text for slot Value, which counts from 1. Value is raised to at
            // least 1 on the icon object itself, so the clamp persists across passes.
            case EnumDragDropType.EnumDragDropMultiVoteContainer:

                {
                    if (so.iconobject.Value < 1)
                        so.iconobject.Value = 1;

                    String text = "\n";

                    // A lifted comparison. If activity is null the right side is null, the
                    // comparison is false, and text stays "\n", so DrawText draws nothing. For
                    // example, Value 3 with two answers also leaves "\n".
                    if (so.iconobject.Value <= activity?.Voting.Answers.AnswerContainer.Count)
                    {

                        text = activity.Voting.Answers.AnswerContainer[so.iconobject.Value - 1].AnswerText;
                    }

                    DrawText(g, text, so, CurrentTemplate);

                }
                break;
            // Vertical result bar for answer Value, which counts from 1. Bar heights are relative
            // to the most-cast answer and grow upward from the bottom edge of the icon rectangle.
            case EnumDragDropType.EnumDragDropMultiVoteBarContainer:

                if (activity != null)
                {
                    if (so.iconobject.Value < 1)
                        so.iconobject.Value = 1;

                    // The guard keeps Value - 1 inside the result list. A Value past the end draws
                    // no bar.
                    if (so.iconobject.Value - 1 < activity.Voting.VotingResults.VotingTotalResults.VotingAnswerResults.VotingAnswerResultContainer.Count)
                    {
                        Rectangle fillrectangle = so.iconobject.GetRectangle(CurrentTemplate.Width, CurrentTemplate.Height, screensize);

                        // 5 pixels is the minimum bar height. It is also the height used when no
                        // answer has any casts yet, since max is then 0 and the division is
                        // skipped.
                        Int32 newheight = 5;
                        Int32 max = activity.Voting.VotingResults.VotingTotalResults.VotingAnswerResults.VotingAnswerResultContainer.Max(a => a.NumberOfCasts);

                        if (max > 0)
                        {
                            Int32 proc = activity.Voting.VotingResults.VotingTotalResults.VotingAnswerResults.VotingAnswerResultContainer[so.iconobject.Value - 1].NumberOfCasts;
                            Single proc2 = (Single)proc / max;

                            // Worked example: max 10, this answer 4, rectangle height 200. That
                            // gives 0.4 * 200 = 80 pixels. An answer with 0 casts gives 0, so
                            // Math.Max keeps 5.
                            newheight = Math.Max(newheight, (Int32)(proc2 * fillrectangle.Height));
                        }

                        // The label colour is overwritten on both branches, so the bar colour
                        // always comes from the template palette, indexed by Value - 1.
                        Int32 xcolor = so.iconobject.LabelColor;
                        if (activity.Voting.VotingData.UsesCustomAnswer == true)
                            xcolor = CurrentTemplate.genericColorSettings.VoteIconColorsMulti[so.iconobject.Value - 1];
                        else
                            xcolor = CurrentTemplate.genericColorSettings.VoteIconColorsParliament[so.iconobject.Value - 1];

                        // The bar keeps the icon's width and bottom edge. Only its top edge moves,
                        // to Bottom - newheight.
                        var drawrectangle = new Rectangle(fillrectangle.Left, fillrectangle.Bottom - newheight, fillrectangle.Width, newheight);
                        GraphicsHelper.DrawRectangle(g, GraphicsHelper.GetColor(xcolor, -1), drawrectangle);
                    }
                }
                break;
            // The vote name uses DrawLabel, so it is clipped to the icon rectangle, unlike the
            // DrawText results.
            case EnumDragDropType.EnumDragDropMultiVoteNameText:
                {
                    if (activity != null)
                        DrawLabel(g, activity.Voting.VotingData.Name, so, CurrentTemplate);
                }
                break;
            // A touch button for answer Value. It is enabled only when the answer exists and the
            // participant has voting rights. A disabled button paints nothing, neither image nor
            // text.
            case EnumDragDropType.EnumDragDropMultivoteTouchControl:
                {
                    if (activity != null)
                    {
                        if (so.iconobject.Value < 1)
                            so.iconobject.Value = 1;

                        if (so.iconobject.Value <= activity.Voting.Answers.AnswerContainer.Count)
                        {
                            if (EasyConfConnect.FormEasyConfConnect.MainLiveAudioVideoStream.VotingInfo.HasVotingRight == true)
                                so.EnabledState = EnumControlButtonEnabledState.Enabled;
                            else
                                so.EnabledState = EnumControlButtonEnabledState.Disabled;
                        }
                        else
                            so.EnabledState = EnumControlButtonEnabledState.Disabled;

                        if (so.EnabledState == EnumControlButtonEnabledState.Enabled)
                        {

                            // The button shows as active when the vote index cast through
                            // TemplateHandler equals this button's answer number. GetIconImage is
                            // not used for this case: ReturnCurrentVotingImage picks the picture
                            // instead.
                            so.ActiveButtonState = TemplateHandler.Instance.CastedVoteIndex == so.iconobject.Value ? EnumControlButtonActiveState.Active : EnumControlButtonActiveState.Inactive;
                            Image xImage = ReturnCurrentVotingImage(so.iconobject.Value);
                            if (xImage != null)
                                GraphicsHelper.DrawTransparentImage(g, xImage, so.iconobject.GetRectangle(CurrentTemplate.Width, CurrentTemplate.Height, screensize), 1);

                            // This index is in range, because this branch runs only when the
                            // Enabled state was set inside the Value <= Count test above.
                            String text = activity.Voting.Answers.AnswerContainer[so.iconobject.Value - 1].AnswerText;
                            DrawText(g, text, so, CurrentTemplate);
                        }
                    }
                }
                break;
            // Cast count for answer Value. When activity is null the lifted comparison is false
            // and nothing is drawn.
            case EnumDragDropType.EnumDragDropMultiVoteNumber:
                {
                    if (so.iconobject.Value < 1)
                        so.iconobject.Value = 1;

                    if (so.iconobject.Value <= activity?.Voting.VotingResults.VotingTotalResults.VotingAnswerResults.VotingAnswerResultContainer.Count)
                    {
                        var number = activity.Voting.VotingResults.VotingTotalResults.VotingAnswerResults.VotingAnswerResultContainer[so.iconobject.Value - 1].NumberOfCasts;
                        String text = number.ToString();

                        DrawText(g, text, so, CurrentTemplate);
                    }
                }
                break;
            // The icon turns active whenever the chat notification count is not zero. The count
            // itself is drawn as text only when it is positive.
            case EnumDragDropType.EnumDragDropMultiVoteStopIcon:
                {
                    Int32 RaiseHandState = GalmeTo.GlobalObjects.ChatNotificationCount;
                    so.ActiveButtonState = RaiseHandState == 0 ? EnumControlButtonActiveState.Inactive : EnumControlButtonActiveState.Active;


                    Image xImage4 = GetIconImage(so);
                    if (xImage4 != null)
                        GraphicsHelper.DrawTransparentImage(g, xImage4, so.iconobject.GetRectangle(CurrentTemplate.Width, CurrentTemplate.Height, screensize), 1);

                    if (RaiseHandState > 0)
                        DrawText(g, RaiseHandState.ToString(), so, CurrentTemplate);
                }
                break;
            // Does not paint. It converts the icon rectangle into fractions of the render size and
            // stores them for EndDrawing. For example, X 480 on a width of 1920 gives 0.25.
            case EnumDragDropType.EnumDragDropTouchpadStatus:
                var TouchpadRectamgelTmp = so.iconobject.GetRectangle(CurrentTemplate.Width, CurrentTemplate.Height, screensize);
                // Float division, so a zero render size produces infinity or NaN here, not an
                // exception.
                touchpadrectangel.X = ((Single)TouchpadRectamgelTmp.X / screensize.Width);
                touchpadrectangel.Y = ((Single)TouchpadRectamgelTmp.Y / screensize.Height);
                touchpadrectangel.Width = ((Single)TouchpadRectamgelTmp.Width / screensize.Width);
                touchpadrectangel.Height = ((Single)TouchpadRectamgelTmp.Height / screensize.Height);
                break;
            // Same normalisation as above. The result feeds SetWebcamVideoWindowsPosition.
            case EnumDragDropType.EnumDragDropClosingTimeColor:
                var TouchpadRectamgelTmp2 = so.iconobject.GetRectangle(CurrentTemplate.Width, CurrentTemplate.Height, screensize);
                touchpadrectangel2.X = ((Single)TouchpadRectamgelTmp2.X / screensize.Width);
                touchpadrectangel2.Y = ((Single)TouchpadRectamgelTmp2.Y / screensize.Height);
                touchpadrectangel2.Width = ((Single)TouchpadRectamgelTmp2.Width / screensize.Width);
                touchpadrectangel2.Height = ((Single)TouchpadRectamgelTmp2.Height / screensize.Height);
                break;
            // Same normalisation. The result feeds SetOneOnOnePosition.
            case EnumDragDropType.EnumDragDropInfoTouchpadColor:
                var TouchpadRectamgelTmp3 = so.iconobject.GetRectangle(CurrentTemplate.Width, CurrentTemplate.Height, screensize);
                touchpadrectangel3.X = ((Single)TouchpadRectamgelTmp3.X / screensize.Width);
                touchpadrectangel3.Y = ((Single)TouchpadRectamgelTmp3.Y / screensize.Height);
                touchpadrectangel3.Width = ((Single)TouchpadRectamgelTmp3.Width / screensize.Width);
                touchpadrectangel3.Height = ((Single)TouchpadRectamgelTmp3.Height / screensize.Height);
                break;

            // Same normalisation. The result feeds SetVideoBounds.
            case EnumDragDropType.EnumDragDropTouchControlPadEdit:
                var TouchpadRectamgelTmp4 = so.iconobject.GetRectangle(CurrentTemplate.Width, CurrentTemplate.Height, screensize);
                TouchPadEditRectangle.X = ((Single)TouchpadRectamgelTmp4.X / screensize.Width);
                TouchPadEditRectangle.Y = ((Single)TouchpadRectamgelTmp4.Y / screensize.Height);
                TouchPadEditRectangle.Width = ((Single)TouchpadRectamgelTmp4.Width / screensize.Width);
                TouchPadEditRectangle.Height = ((Single)TouchpadRectamgelTmp4.Height / screensize.Height);
                break;
            // Static texts draw their translated icon name. The two status types that follow draw
            // nothing here.
            case EnumDragDropType.EnumDragDropDefaultText:
            case EnumDragDropType.EnumDragDropAgendaLabel:
                DrawText(g, Localization.TranslateIconName(so.iconobject), so, CurrentTemplate);
                break;
            case EnumDragDropType.EnumDragDropStatusText:
            case EnumDragDropType.EnumDragDropStatusColor:
                break;
            // The meeting subject goes through DrawLabel, so it is clipped to the icon rectangle.
            // A null subject is passed on as it stands.
            case EnumDragDropType.EnumDragDropMeetingSubject:
                {
                    string holdtext = EasyConfConnect.FormEasyConfConnect.MainLiveAudioVideoStream.MeetingInfo.MeetingSubject;
                    DrawLabel(g, holdtext, so, CurrentTemplate);
                }
                break;
            case EnumDragDropType.EnumDragDropAgendaLabelHost:
                {
                    // A missing agenda title becomes an empty string, so the label draws an empty
                    // text.
                    string holdtext = EasyConfConnect.FormEasyConfConnect.MainLiveAudioVideoStream.AgendaInfo.Title ?? string.Empty;
                    DrawLabel(g, holdtext, so, CurrentTemplate);
                }
                break;


            case EnumDragDropType.EnumDragDropPresenterLabel:
                {
                    // A missing host name becomes empty, and DrawText then returns without
                    // drawing.
                    string holdtext = EasyConfConnect.FormEasyConfConnect.MainLiveAudioVideoStream.MeetingInfo.HostName ?? string.Empty;
                    DrawText(g, holdtext, so, CurrentTemplate);
                }



                break;

            case EnumDragDropType.EnumDragDropDateLabel:
                // Date and time follow the current culture's short formats and are read again on
                // every paint.
                DrawText(g, DateTime.Now.ToShortDateString(), so, CurrentTemplate);
                break;
            case EnumDragDropType.EnumDragDropTimeLabel:
                DrawText(g, DateTime.Now.ToShortTimeString(), so, CurrentTemplate);
                break;
            case EnumDragDropType.EnumDragDropUser:
                {



                    // The participant's name is read through CurrentParticipant without a null
                    // check.
                    String holdtext = EasyConfConnect.FormEasyConfConnect.MainLiveAudioVideoStream.CurrentParticipant.Name;
                    DrawText(g, holdtext, so, CurrentTemplate);
                }


                break;
            // Plain icons branch again on their touch action. Each branch decides its own enabled
            // and active state before drawing.
            case EnumDragDropType.EnumDragDropIcon:
                var TouchControlButton = so.iconobject.Action;

                switch (TouchControlButton)
                {
                    // Push to talk is enabled only for an approved meeting when the settings are
                    // not waiting before joining. BoleanToToggleButton then decides whether it
                    // shows as active for this pass.
                    case EnumTouchControlAction.PushToTalk:
                        {
                            if (EasyConfConnect.FormEasyConfConnect.MainLiveAudioVideoStream.MeetingInfo.Approved == true && !GalmeTo.GlobalObjects.Settings.WaitingBeforeJoining)
                                so.EnabledState = EnumControlButtonEnabledState.Enabled;
                            else
                                so.EnabledState = EnumControlButtonEnabledState.Disabled;

                            BoleanToToggleButton(so);
                            Image xImage = GetIconImage(so);
                            if (xImage != null)
                                GraphicsHelper.DrawTransparentImage(g, xImage, so.iconobject.GetRectangle(CurrentTemplate.Width, CurrentTemplate.Height, screensize), 1);

                            String text;
                            // While waiting before joining, a fixed untranslated text replaces the
                            // icon's translated name.
                            if (GalmeTo.GlobalObjects.Settings.WaitingBeforeJoining)
                                text = "Waiting before joining";
                            else
                                text = Localization.TranslateIconName(so.iconobject);

                            DrawText(g, text, so, CurrentTemplate);
                        }


                        break;
                    // Active while the current participant's screen share status is anything but
                    // none. Because of the null-conditionals, a missing stream or participant
                    // gives null, which also counts as not none, so the icon shows active.
                    case EnumTouchControlAction.PushToTalkAcknowledge:
                        {
                            Image xImage = null;
                            Color BackgroundColor;
                            if (EasyConfConnect.FormEasyConfConnect.MainLiveAudioVideoStream?.CurrentParticipant?.ScreenShareStatus != RequestStatus.none)
                            {
                                so.FontIsActive = true;
                                BackgroundColor = GraphicsHelper.GetColor(CurrentTemplate.genericColorSettings.AciveMicColor, -1);
                                xImage = TextRenderer.LoadImage(so.iconobject.IconActiveImageHash);
                            }
                            else
                            {
                                so.FontIsActive = false;
                                BackgroundColor = GraphicsHelper.GetColor(Color.DimGray);
                                xImage = TextRenderer.LoadImage(so.iconobject.IconImageHash);
                            }
                            // With no image for the chosen state, the rectangle is filled with the
                            // state colour and the inactive image is loaded. In this case the
                            // separate if below still draws that image over the fill.
                            if (xImage == null)
                            {
                                GraphicsHelper.DrawRectangle(g, BackgroundColor, so.iconobject.GetRectangle(CurrentTemplate.Width, CurrentTemplate.Height, screensize));
                                xImage = TextRenderer.LoadImage(so.iconobject.IconImageHash);
                            }
                            if (xImage != null)
                            {
                                // Centres the image at its own pixel size inside the icon
                                // rectangle, instead of stretching it the way DrawTransparentImage
                                // with the full rectangle does.
                                var rect2 = LayoutHelper.GetRectangle((Single)GraphicsHelper.GetImageWidth(xImage), (Single)GraphicsHelper.GetImageHeight(xImage), so.iconobject.GetRectangle(CurrentTemplate.Width, CurrentTemplate.Height, screensize), 0, HorizontalAlignmentEnum.Center, VerticalAlignmentEnum.Center, 10000f, 10000f);
                                GraphicsHelper.DrawTransparentImage(g, xImage, new Rectangle(rect2.X, rect2.Y, rect2.Width, rect2.Height), 1);
                            }

                            DrawText(g, Localization.TranslateIconName(so.iconobject), so, CurrentTemplate);

                        }
                        break;
                    // Same pattern, with the active state driven by the main form's MuteWebcam
                    // flag. Here the fallback sits in an if/else, so after the colour fill the
                    // reloaded inactive image is not drawn.
                    case EnumTouchControlAction.PushToTalkAcknowledgeAgenda:
                        {
                            Image xImage = null;
                            Color BackgroundColor;
                            if (EasyConfConnect.FormEasyConfConnect.main.MuteWebcam)
                            {
                                so.FontIsActive = true;
                                BackgroundColor = GraphicsHelper.GetColor(CurrentTemplate.genericColorSettings.AciveMicColor, -1);
                                xImage = TextRenderer.LoadImage(so.iconobject.IconActiveImageHash);
                            }
                            else
                            {
                                so.FontIsActive = false;
                                BackgroundColor = GraphicsHelper.GetColor(Color.DimGray);
                                xImage = TextRenderer.LoadImage(so.iconobject.IconImageHash);
                            }
                            if (xImage == null)
                            {
                                GraphicsHelper.DrawRectangle(g, BackgroundColor, so.iconobject.GetRectangle(CurrentTemplate.Width, CurrentTemplate.Height, screensize));
                                xImage = TextRenderer.LoadImage(so.iconobject.IconImageHash);
                            }
                            else
                            {
                                var rect2 = LayoutHelper.GetRectangle((Single)GraphicsHelper.GetImageWidth(xImage), (Single)GraphicsHelper.GetImageHeight(xImage), so.iconobject.GetRectangle(CurrentTemplate.Width, CurrentTemplate.Height, screensize), 0, HorizontalAlignmentEnum.Center, VerticalAlignmentEnum.Center, 10000f, 10000f);
                                GraphicsHelper.DrawTransparentImage(g, xImage, new Rectangle(rect2.X, rect2.Y, rect2.Width, rect2.Height), 1);
                            }

                            DrawText(g, Localization.TranslateIconName(so.iconobject), so, CurrentTemplate);

                        }
                        break;
                    // Active when AudioInputControl reports the microphone as not enabled. The
                    // fill-or-image logic matches the agenda variant.
                    case EnumTouchControlAction.PushToTalkAcknowledgeHostMute:
                        {
                            Image xImage = null;
                            Color BackgroundColor;
                            if (!AudioInputControl.IsMicEnabled())
                            {
                                so.FontIsActive = true;
                                BackgroundColor = GraphicsHelper.GetColor(CurrentTemplate.genericColorSettings.AciveMicColor, -1);
                                xImage = TextRenderer.LoadImage(so.iconobject.IconActiveImageHash);
                            }
                            else
                            {
                                so.FontIsActive = false;
                                BackgroundColor = GraphicsHelper.GetColor(Color.DimGray);
                                xImage = TextRenderer.LoadImage(so.iconobject.IconImageHash);
                            }
                            if (xImage == null)
                            {
                                GraphicsHelper.DrawRectangle(g, BackgroundColor, so.iconobject.GetRectangle(CurrentTemplate.Width, CurrentTemplate.Height, screensize));
                                xImage = TextRenderer.LoadImage(so.iconobject.IconImageHash);
                            }
                            else
                            {
                                var rect2 = LayoutHelper.GetRectangle((Single)GraphicsHelper.GetImageWidth(xImage), (Single)GraphicsHelper.GetImageHeight(xImage), so.iconobject.GetRectangle(CurrentTemplate.Width, CurrentTemplate.Height, screensize), 0, HorizontalAlignmentEnum.Center, VerticalAlignmentEnum.Center, 10000f, 10000f);
                                GraphicsHelper.DrawTransparentImage(g, xImage, new Rectangle(rect2.X, rect2.Y, rect2.Width, rect2.Height), 1);
                            }

                            DrawText(g, Localization.TranslateIconName(so.iconobject), so, CurrentTemplate);

                        }
                        break;

                    // Active while the current participant's raised-hand status is true. Both
                    // branches use DimGray as the fill, so only the image and FontIsActive change.
                    case EnumTouchControlAction.PushToTalkAcknowledgeTechno:
                        {
                            Image xImage = null;
                            Color BackgroundColor;
                            if (EasyConfConnect.FormEasyConfConnect.MainLiveAudioVideoStream.CurrentParticipant.RaiseHandStatus == true)
                            {
                                so.FontIsActive = true;
                                BackgroundColor = GraphicsHelper.GetColor(Color.DimGray);
                                xImage = TextRenderer.LoadImage(so.iconobject.IconActiveImageHash);
                            }
                            else
                            {
                                so.FontIsActive = false;
                                BackgroundColor = GraphicsHelper.GetColor(Color.DimGray);
                                xImage = TextRenderer.LoadImage(so.iconobject.IconImageHash);
                            }
                            if (xImage == null)
                            {
                                GraphicsHelper.DrawRectangle(g, BackgroundColor, so.iconobject.GetRectangle(CurrentTemplate.Width, CurrentTemplate.Height, screensize));
                                xImage = TextRenderer.LoadImage(so.iconobject.IconImageHash);
                            }
                            else
                            {
                                var rect2 = LayoutHelper.GetRectangle((Single)GraphicsHelper.GetImageWidth(xImage), (Single)GraphicsHelper.GetImageHeight(xImage), so.iconobject.GetRectangle(CurrentTemplate.Width, CurrentTemplate.Height, screensize), 0, HorizontalAlignmentEnum.Center, VerticalAlignmentEnum.Center, 10000f, 10000f);
                                GraphicsHelper.DrawTransparentImage(g, xImage, new Rectangle(rect2.X, rect2.Y, rect2.Width, rect2.Height), 1);
                            }

                            DrawText(g, Localization.TranslateIconName(so.iconobject), so, CurrentTemplate);

                        }
                        break;
                    // Enabled by default, with full opacity. It becomes disabled, drawn at 0.25
                    // and on a half-transparent grey fill only when the source microphone is
                    // inactive, the participant is not a technician, and the one-to-one call is on
                    // call.
                    case EnumTouchControlAction.PushToCall:
                        {
                            Image xImage = null;
                            Color BackgroundColor;
                            Single alfa = 1.00f;
                            so.EnabledState = EnumControlButtonEnabledState.Enabled;
                            // An active source microphone always shows the active image and leaves
                            // the button enabled, whatever the call state is.
                            if (EasyConfConnect.FormEasyConfConnect.MainLiveAudioVideoStream.oneToOneCall.SourceMicActive == true)
                            {
                                so.FontIsActive = true;
                                BackgroundColor = GraphicsHelper.GetColor(Color.DimGray);
                                xImage = TextRenderer.LoadImage(so.iconobject.IconActiveImageHash);

                            }
                            else
                            {


                                so.FontIsActive = false;
                                xImage = TextRenderer.LoadImage(so.iconobject.IconImageHash);
                                if (EasyConfConnect.FormEasyConfConnect.MainLiveAudioVideoStream.CurrentParticipant.Istechnician == false && EasyConfConnect.FormEasyConfConnect.MainLiveAudioVideoStream.oneToOneCall.state == GlobalSharedDataLib.GalmeTo.Models.Enums.ConnectionState.OnCall)
                                {
                                    BackgroundColor = GraphicsHelper.GetColor(Color.FromArgb(128, 128, 128, 128));
                                    alfa = .25f;
                                    so.EnabledState = EnumControlButtonEnabledState.Disabled;
                                }
                                else
                                    BackgroundColor = GraphicsHelper.GetColor(Color.DimGray);

                            }
                            if (xImage == null)
                            {
                                GraphicsHelper.DrawRectangle(g, BackgroundColor, so.iconobject.GetRectangle(CurrentTemplate.Width, CurrentTemplate.Height, screensize));
                                xImage = TextRenderer.LoadImage(so.iconobject.IconImageHash);
                            }
                            else
                            {
                                var rect2 = LayoutHelper.GetRectangle((Single)GraphicsHelper.GetImageWidth(xImage), (Single)GraphicsHelper.GetImageHeight(xImage), so.iconobject.GetRectangle(CurrentTemplate.Width, CurrentTemplate.Height, screensize), 0, HorizontalAlignmentEnum.Center, VerticalAlignmentEnum.Center, 10000f, 10000f);
                                GraphicsHelper.DrawTransparentImage(g, xImage, new Rectangle(rect2.X, rect2.Y, rect2.Width, rect2.Height), alfa);
                            }

                            DrawText(g, Localization.TranslateIconName(so.iconobject), so, CurrentTemplate);
                        }
                        break;
                    // Microphone toggle with three states, checked in order: last active, then
                    // microphone requested, then off. Each state has its own custom image from tc
                    // and its own fill colour.
                    case EnumTouchControlAction.ClassTouchControlToggleMicrofon:
                        {
                            ToggleCurrentSeatMicSettings tc = so.iconobject.ToggleCurrentSeatMicSettings;
                            Image customimage = null;
                            Color BackgroundColor;


                            // LastActive takes priority. A pending request is shown only while the
                            // channel is not last active.
                            if (EasyConfConnect.FormEasyConfConnect.MainLiveAudioVideoStream.StreamChannel.LastActive == true)
                            {
                                // tc can be null. The custom image then stays null and the plain
                                // colour fill is used instead.
                                if (tc != null)
                                    customimage = TextRenderer.LoadImage(tc.IconMicrophoneOnHash);

                                BackgroundColor = GraphicsHelper.GetColor(CurrentTemplate.genericColorSettings.AciveMicColor, -1);
                            }
                            else
                                if (EasyConfConnect.FormEasyConfConnect.MainLiveAudioVideoStream.CurrentParticipant.MicrophoneStatus == RequestStatus.requested)
                            {
                                if (tc != null)
                                    customimage = TextRenderer.LoadImage(tc.IconMicrophoneInRequestHash);

                                BackgroundColor = GraphicsHelper.GetColor(CurrentTemplate.genericColorSettings.ActiveRequestColor, -1);
                            }

                            else
                            {
                                if (tc != null)
                                    customimage = TextRenderer.LoadImage(tc.IconMicrophoneOffHash);



                                BackgroundColor = GraphicsHelper.GetColor(Color.DimGray);
                            }

                            // The custom image covers the whole rectangle. Without one, the state
                            // colour fills it.
                            if (customimage != null)
                                GraphicsHelper.DrawTransparentImage(g, customimage, so.iconobject.GetRectangle(CurrentTemplate.Width, CurrentTemplate.Height, screensize), 1);
                            else
                                GraphicsHelper.DrawRectangle(g, BackgroundColor, so.iconobject.GetRectangle(CurrentTemplate.Width, CurrentTemplate.Height, screensize));

                            // The icon's own image is always drawn centred on top of the custom
                            // image or colour, whatever the microphone state.
                            Image xImage2 = TextRenderer.LoadImage(so.iconobject.IconImageHash);

                            if (xImage2 != null)
                            {
                                var rect2 = LayoutHelper.GetRectangle((Single)GraphicsHelper.GetImageWidth(xImage2), (Single)GraphicsHelper.GetImageHeight(xImage2), so.iconobject.GetRectangle(CurrentTemplate.Width, CurrentTemplate.Height, screensize), 0, HorizontalAlignmentEnum.Center, VerticalAlignmentEnum.Center, 10000f, 10000f);
                                GraphicsHelper.DrawTransparentImage(g, xImage2, new Rectangle(rect2.X, rect2.Y, rect2.Width, rect2.Height), 1);
                            }

                            DrawText(g, Localization.TranslateIconName(so.iconobject), so, CurrentTemplate);
                            break;
                        }
                    // Any other action toggles the active state, then draws the image for that
                    // state and the translated name.
                    default:
                        BoleanToToggleButton(so);
                        Image xImage3 = GetIconImage(so);

                        if (xImage3 != null)
                            GraphicsHelper.DrawTransparentImage(g, xImage3, so.iconobject.GetRectangle(CurrentTemplate.Width, CurrentTemplate.Height, screensize), 1);

                        DrawText(g, Localization.TranslateIconName(so.iconobject), so, CurrentTemplate);
                        break;
                }


                break;
        }
    }

    /// <summary>
    /// Gives a button one active pass after RunOnce is set. It clears RunOnce, marks the button
    /// active and asks TemplateHandler to update the screen. On the next call RunOnce is false, so
    /// the button falls back to inactive and its normal font.
    /// </summary>
    void BoleanToToggleButton(ClassIconObjectPair so)
    {
        if (so.RunOnce == true)
        {
            so.RunOnce = false;
            so.ActiveButtonState = EnumControlButtonActiveState.Active;
            so.FontIsActive = true;

            TemplateHandler.Instance.UpdateScreen();
        }
        else
        {
            so.ActiveButtonState = EnumControlButtonActiveState.Inactive;
            so.FontIsActive = false;
        }
    }

    /// <summary>
    /// Picks the image for a voting button. The answer-specific image is shown only when this
    /// answer is the one voted for, or when MyVotedAnswerID equals 254. Otherwise the generic touch
    /// image is shown.
    /// </summary>
    private Image ReturnCurrentVotingImage(Int32 AnswerIndex)
    {
        var Answer = EasyConfConnect.FormEasyConfConnect.MainLiveAudioVideoStream.VotingInfo;

        // position is the answer's index in the list, found by matching ID. It is -1 when no
        // answer has that ID.
        Int32 position = Answer.Answers.IndexOf(Answer.Answers.Find(a => a.ID == AnswerIndex));
        Boolean AllhasBeenVoted = Answer.MyVotedAnswerID == 254;
        Boolean iHasVoted = Answer.MyVotedAnswerID == AnswerIndex;
        // The answer image list depends on whether the vote uses custom answers.
        var res = CurrentTemplate.TouchIconVotingAnswerHash;

        if (Answer.UsesCustomAnswers == true)
            res = CurrentTemplate.TouchIconMultivoteAnswerHash;

        if (AllhasBeenVoted || iHasVoted)
        {
            // With more than six answers every voted button uses image 0. For example, 4 answers
            // where answer ID 3 sits at index 2 and was voted uses res[2].
            Int32 realposition = Answer.Answers.Count > 6 ? 0 : position;
            // An answer that was not found falls back to the generic touch image rather than
            // indexing with -1.
            if (realposition < 0)
                return TextRenderer.LoadImage(CurrentTemplate.TouchIconImageHash);
            return TextRenderer.LoadImage(res[realposition]);
        }
        return TextRenderer.LoadImage(CurrentTemplate.TouchIconImageHash);
    }

    internal Image GetIconImage(ClassIconObjectPair ctc)
    {
        return GetIconImage(ctc, CurrentTemplate);
    }

    /// <summary>
    /// Maps ActiveButtonState to image bytes. Inactive and Active use the icon's own hash, falling
    /// back to the template default when that hash is null. Hidden and any other state pass null to
    /// LoadImage.
    /// </summary>
    internal static Image GetIconImage(ClassIconObjectPair ctc, ClassTemplateLayout CurrentTemplate)
    {
        Byte[] img;
        switch (ctc.ActiveButtonState)
        {
            case EnumControlButtonActiveState.Hidden:
                img = null;
                break;
            case EnumControlButtonActiveState.Inactive:
                img = ctc.iconobject.IconImageHash ?? CurrentTemplate.TouchInactiveHash;
                break;
            case EnumControlButtonActiveState.Active:
                img = ctc.iconobject.IconActiveImageHash ?? CurrentTemplate.TouchActiveHash;
                break;
            default:
                img = null;
                break;
        }
        return TextRenderer.LoadImage(img);

    }

    /// <summary>
    /// Draws a single outlined label clipped to the icon rectangle. The active font set is used
    /// only when the pair's font is active and the icon enables an active font.
    /// </summary>
    internal static void DrawLabel(Graphics g, string text, ClassIconObjectPair ctc, ClassTemplateLayout CurrentTemplate)
    {
        var rectangel = ctc.iconobject.GetRectangle(CurrentTemplate.Width, CurrentTemplate.Height, TemplateHandler.Instance.RenderSize);

        GraphicsHelper.SetClip(g, rectangel);

        if (ctc.FontIsActive == true && ctc.iconobject.UseActiveFont == true)
            TextRenderer.DrawOutlinedText(g, text, rectangel, ctc.iconobject.ActiveLabelFontGlow, GraphicsHelper.GetColor(ctc.iconobject.ActiveLabelColor, -1), ctc.iconobject.ActiveLabelFontName, (Int32)ctc.iconobject.ActiveLabelFontSize, ctc.iconobject.ActiveLabelFontStyle, ctc.iconobject.TextAllignment);
        else
            TextRenderer.DrawOutlinedText(g, text, rectangel, ctc.iconobject.LabelFontGlow, GraphicsHelper.GetColor(ctc.iconobject.LabelColor, -1), ctc.iconobject.LabelFontName, (Int32)ctc.iconobject.LabelFontSize, ctc.iconobject.LabelFontStyle, ctc.iconobject.TextAllignment);

        // The clip is reset after drawing so later icons are not cut to this rectangle. An
        // exception thrown in DrawOutlinedText would skip the reset.
        GraphicsHelper.ResetClip(g);
    }


    /// <summary>
    /// Draws multi-line text for an icon. It returns early for blank text, hidden buttons and font
    /// sizes below 2. A null text throws at Trim, which runs before the try block. Failures inside
    /// the try are caught and written to the console.
    /// </summary>
    internal static void DrawText(Graphics g, string text, ClassIconObjectPair ctc, ClassTemplateLayout CurrentTemplate)
    {
        if (text.Trim() == string.Empty || ctc.ActiveButtonState == EnumControlButtonActiveState.Hidden)
            return;

        Size screensize = TemplateHandler.Instance.RenderSize;

        try
        {
            var ah = ctc.iconobject.TextAllignment;




            Int32 lingangle = ctc.iconobject.LabelFontAngle;
            // The active font values are used only when FontIsActive is set and the icon also has
            // UseActiveFont. Otherwise every font value below comes from the normal label
            // settings.
            Boolean useActiveFont = ctc.FontIsActive ? ctc.iconobject.UseActiveFont : false;

            Int32 fontsize = useActiveFont ? (Int32)ctc.iconobject.ActiveLabelFontSize : (Int32)ctc.iconobject.LabelFontSize;
            Int32 glow = useActiveFont ? (Int32)ctc.iconobject.ActiveLabelFontGlow : (Int32)ctc.iconobject.LabelFontGlow;
            Int32 fontColor = useActiveFont ? (Int32)ctc.iconobject.ActiveLabelColor : (Int32)ctc.iconobject.LabelColor;
            String fontName = useActiveFont ? (String)ctc.iconobject.ActiveLabelFontName : (String)ctc.iconobject.LabelFontName;
            String FontStyle = useActiveFont ? ctc.iconobject.ActiveLabelFontStyle : ctc.iconobject.LabelFontStyle;







            // The text width defaults to the full template width. UseMaxLabelWidth replaces it
            // with MaxLabelWidth, and the default branch below can narrow it further.
            Int32 width = CurrentTemplate.Width;
            
            if (ctc.iconobject.UseMaxLabelWidth)
                width = ctc.iconobject.MaxLabelWidth;







            if (fontsize < 2) return;

            Color bgcolor;

            // Disabled icons draw their text with 75 passed as the second GetColor argument,
            // instead of the -1 used when enabled.
            if (ctc.EnabledState == EnumControlButtonEnabledState.Disabled)
                bgcolor = GraphicsHelper.GetColor(fontColor, 75);
            else
                bgcolor = GraphicsHelper.GetColor(fontColor, -1);




            Int32 x, y;

            // Listed types place their text at the icon's own label position. Every other type
            // starts at the top-left of the icon rectangle.
            switch (ctc.iconobject.type)
            {
                case EnumDragDropType.EnumDragDropUser:
                case EnumDragDropType.EnumDragDropDateLabel:
                case EnumDragDropType.EnumDragDropTimeLabel:
                case EnumDragDropType.EnumDragDropDefaultText:                    
                case EnumDragDropType.EnumDragDropPresenterLabel:

                case EnumDragDropType.EnumDragDropMeetingSubjectNum:
                case EnumDragDropType.EnumDragDropAgendaLabelHostNum:
                case EnumDragDropType.EnumDragDropDefaultTextNum:
                
                case EnumDragDropType.EnumDragDropEventLabel:

                case EnumDragDropType.EnumDragDropMultivoteTouchControl:
                case EnumDragDropType.EnumDragDropMultiVoteNumber:

                case EnumDragDropType.EnumDragDropMultiVoteMajorityText:
                case EnumDragDropType.EnumDragDropMultiVoteQuorumText:
                case EnumDragDropType.EnumDragDropVoting:
                case EnumDragDropType.EnumDragDropMultiVoteTotalCastsText:
                case EnumDragDropType.EnumDragDropMultiVoteNumberOfVotersWithoutVoteText:

                case EnumDragDropType.EnumDragDropButton:
                case EnumDragDropType.EnumDragDropStopCamPositionIcon:
                case EnumDragDropType.EnumDragDropPinnedVideoIcon:
                case EnumDragDropType.EnumDragDropAllVideosIcon:
                case EnumDragDropType.EnumDragDropIconPositionMic:
                case EnumDragDropType.EnumDragDropIcon:
                case EnumDragDropType.EnumDragDropMultiVoteStopIcon:


                    x = ctc.iconobject.LabelX;
                    // Anchored horizontally but not to the left, the label moves by the extra
                    // render width. For example, template width 1280, render width 1920 and LabelX
                    // 100 give x = 740.
                    if (((GalmeTo.EnumAnchor)ctc.iconobject.Anchors & GalmeTo.EnumAnchor.Horizontal) > 0)
                        if (((GalmeTo.EnumAnchor)ctc.iconobject.Anchors & GalmeTo.EnumAnchor.Left) <= 0)
                            x = x + (screensize.Width - CurrentTemplate.Width);

                    y = ctc.iconobject.LabelY;
                    // The same rule for the vertical axis. A label anchored vertically but not to
                    // the top shifts down by the render height minus the template height.
                    if (((GalmeTo.EnumAnchor)ctc.iconobject.Anchors & GalmeTo.EnumAnchor.Vertical) > 0)
                        if (((GalmeTo.EnumAnchor)ctc.iconobject.Anchors & GalmeTo.EnumAnchor.Top) <= 0)
                            y = y + (screensize.Height - CurrentTemplate.Height);
                    break;

                default:
                    {
                        Rectangle r = ctc.iconobject.GetRectangle(CurrentTemplate.Width, CurrentTemplate.Height, screensize);
                        x = r.Left;
                        y = r.Top;

                        // In the rectangle case the text width is capped at the rectangle width,
                        // so it cannot run past the icon.
                        width = Math.Min(width, r.Width);

                        break;
                    }
            }

            TextRenderer.DrawMultilineText(g, text, x, y, width, glow, bgcolor, fontName, fontsize, FontStyle, ah, lingangle);
        }
        catch (Exception p)
        {
            // Only the stack trace is written, with a fixed prefix. Drawing of other icons
            // continues.
            System.Console.WriteLine("DrawTextInRectangel" + p.StackTrace);
        }
    }
}
