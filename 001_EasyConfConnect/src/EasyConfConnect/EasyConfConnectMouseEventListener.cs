/*
 * Turns clicks on the controls of the active screen template into meeting actions; dragging and
 * scrolling are accepted but do nothing. ControlClicked first marks the clicked pair and redraws.
 * It then branches on the icon object's type: vote items cast a vote, navigation items switch
 * templates, previous/next items step the shared translation channel number, and buttons dispatch
 * on their Action. Button actions go to the live audio/video stream, the main display or the audio
 * control. State shared with other code includes the global ChannelNumber setting,
 * FormEasyConfConnect.MainLiveAudioVideoStream and its oneToOneCall, and
 * ActiveTemplate.selectedParticipant.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using GlobalSharedDataLib.GalmeTo.GlobalObjects;
using GalmeTo;
using GalmeTo.API;
using GlobalSharedDataLib.GalmeTo.Models.Enums;
using GalmeTo.UI.Models;
using NameSpaceMeetingPresenter;
using NameSpaceSynopticEditor;
using GalmeTo.IO;
using Debug = System.Diagnostics.Debug;
using EasyConfConnectLibV2.Net.Models.ObjectExtentions;
using EasyConfConnectLibV2.Net.Models;
using EasyConfConnectLibV2.Net.Models.Api;
using GalmeTo.Models;
using ClassIconObjectPair = NameSpaceSynopticEditor.ClassIconObjectPair;
using ClassSynopticDisplayTemplate = NameSpaceSynopticEditor.ClassSynopticDisplayTemplate;

namespace EasyConfConnect
{
    /// <summary>
    /// Listener that the template code calls for mouse input on synoptic controls; it keeps no
    /// state of its own and reads or writes only static globals.
    /// </summary>
    class EasyConfConnectMouseEventListener : IMouseEventListener
    {
        /// <summary>
        /// clickedItem and its iconobject are dereferenced without checks, so both must be
        /// non-null. A type that no case matches ends after the first redraw.
        /// </summary>
        public void ControlClicked(ClassIconObjectPair clickedItem)
        {
            // RunOnce is set before the redraw so that this redraw already sees the flag; every
            // click, handled or not, therefore causes at least one UpdateScreen.
            clickedItem.RunOnce = true;
            TemplateHandler.Instance.UpdateScreen();

            switch (clickedItem.iconobject.type)
            {
                case EnumDragDropType.pdf:
                    TemplateHandler.Instance.CastVote(clickedItem.iconobject.Value);
                    break;
                case EnumDragDropType.navigate:
                case EnumDragDropType.navigate_button:
                    // Navigation is allowed only when no voting activity is open: a null Type
                    // (including any null link in the ?. chain), None, Closed or Finished. Any
                    // other activity type silently ignores the click.
                    if (FormEasyConfConnect.MainLiveAudioVideoStream.StreamChannel.myIdentity.initialMeetingConditions?.votingActivity?.Type == null ||
                        FormEasyConfConnect.MainLiveAudioVideoStream.StreamChannel.myIdentity.initialMeetingConditions?.votingActivity?.Type == EnumActivityType.None ||
                        FormEasyConfConnect.MainLiveAudioVideoStream.StreamChannel.myIdentity.initialMeetingConditions?.votingActivity?.Type == EnumActivityType.Closed ||
                        FormEasyConfConnect.MainLiveAudioVideoStream.StreamChannel.myIdentity.initialMeetingConditions?.votingActivity?.Type == EnumActivityType.Finished)
                    {
                        TemplateHandler.Instance.ChangeTemplate(clickedItem.iconobject.TemplateID);

                    }
                    break;
                case EnumDragDropType.previous_participants:
                    // The previous/next arrows act only when pinned to a number object; a null
                    // PinnedObject gives a null switch value, so no case matches and nothing
                    // changes.
                    switch (clickedItem.PinnedObject?.iconobject.type)
                    {
                        case EnumDragDropType.number:
                            // The lower bound is 0: from 1 a click gives 0, and further clicks at
                            // 0 are ignored.
                            if (EasyConfConnectLibV2.Net.Models.GlobalObjects.topSettings.applicationSettings.ChannelNumber > 0)
                            {
                                EasyConfConnectLibV2.Net.Models.GlobalObjects.topSettings.applicationSettings.ChannelNumber--;
                                // The number alone does not switch audio; the DoChangeChannel flag
                                // on the stream channel signals the change, and the redraw then
                                // shows the new number.
                                FormEasyConfConnect.MainLiveAudioVideoStream.StreamChannel.DoChangeChannel = true;
                                TemplateHandler.Instance.UpdateScreen();
                            }
                            break;
                    }
                    break;
                case EnumDragDropType.next_participants:
                    switch (clickedItem.PinnedObject?.iconobject.type)
                    {
                        case EnumDragDropType.number:
                            // The upper bound is inclusive of AmountOfTranslationChannels as a
                            // reachable value: with 3 channels, 2 steps to 3, and at 3 the click
                            // is ignored. The valid range is therefore
                            // 0..AmountOfTranslationChannels.
                            if (EasyConfConnectLibV2.Net.Models.GlobalObjects.topSettings.applicationSettings.ChannelNumber < EasyConfConnectLibV2.Net.Models.GlobalObjects.AmountOfTranslationChannels)
                            {
                                EasyConfConnectLibV2.Net.Models.GlobalObjects.topSettings.applicationSettings.ChannelNumber++;
                                FormEasyConfConnect.MainLiveAudioVideoStream.StreamChannel.DoChangeChannel = true;
                                TemplateHandler.Instance.UpdateScreen();
                            }
                            break;
                    }

                    break;
                case EnumDragDropType.button:
                    switch (clickedItem.iconobject.Action)
                    {
                        // Only a status of None sends a request; any other status withdraws it.
                        // Unlike the camera and microphone toggles, this case does not redraw
                        // here.
                        case EnumTouchControlAction.request_microphone_button:
                            //start/stop request mic
                            if (FormEasyConfConnect.MainLiveAudioVideoStream.CurrentParticipant.MicrophoneStatus == RequestStatus.None)
                                FormEasyConfConnect.MainLiveAudioVideoStream.RequestMicrophone();
                            else
                                FormEasyConfConnect.MainLiveAudioVideoStream.UnrequestMicrophone();
                            break;

                        case EnumTouchControlAction.camera_on_off_button:
                            //toggle camera muted
                            GalmeTo.GlobalObjects.mainDisplay.ToggleMuteCamera();
                            TemplateHandler.Instance.UpdateScreen();
                            break;

                        case EnumTouchControlAction.mic_on_off_button:
                            //toggle mic on off
                            ConnectAllAudioControl.ToggleMuteOfCurrentInputDevice();
                            TemplateHandler.Instance.UpdateScreen();
                            break;

                        case EnumTouchControlAction.raise_hand_button:
                            //start/stop raise hand
                            if (FormEasyConfConnect.MainLiveAudioVideoStream
                                .CurrentParticipant.RaiseHandStatus == false)
                                FormEasyConfConnect.MainLiveAudioVideoStream.RaiseHand();
                            else
                                FormEasyConfConnect.MainLiveAudioVideoStream
                                    .LowerHand(); // do toggle - raise if not raised, lower if raised
                            break;

                        case EnumTouchControlAction.approve_meeting_button:
                            // Only a technician may approve, and only while a participant with a
                            // non-empty ID is selected; otherwise the click does nothing.
                            if (FormEasyConfConnect.MainLiveAudioVideoStream.CurrentParticipant.Istechnician)
                                if (ActiveTemplate.selectedParticipant.ID != Guid.Empty)
                                {
                                    FormEasyConfConnect.MainLiveAudioVideoStream
                                        .ApproveDelegate(ActiveTemplate.selectedParticipant
                                            .ID); //move from registration to main meeting
                                    // After approval, any one-to-one call is ended. The microphone
                                    // flag and Disconnected state are set before
                                    // SendOneOnOneUpdate so that the update carries them.
                                    FormEasyConfConnect.MainLiveAudioVideoStream.oneToOneCall.SourceMicActive = false;
                                    FormEasyConfConnect.MainLiveAudioVideoStream.oneToOneCall.state =
                                        ConnectionState.Disconnected;
                                    FormEasyConfConnect.MainLiveAudioVideoStream.SendOneOnOneUpdate();
                                }

                            break;

                        case EnumTouchControlAction.move_to_waiting_room_button:
                            // The same technician and selection guard as approval applies, but the
                            // one-to-one call is left untouched here.
                            if (FormEasyConfConnect.MainLiveAudioVideoStream.CurrentParticipant.Istechnician)
                                if (ActiveTemplate.selectedParticipant.ID != Guid.Empty)
                                {
                                    FormEasyConfConnect.MainLiveAudioVideoStream.SendDelegateToWaitingRoom(ActiveTemplate.selectedParticipant
                                        .ID); //move from main to registration
                                }

                            break;

                        case EnumTouchControlAction.deselect_all_button:
                            // Deselection works by handing the template a freshly constructed
                            // Participant instead of null, so later code reads its fields rather
                            // than checking for null.
                            ActiveTemplate.SelectedPersonChanged(new Participant());
                            break;

                        case EnumTouchControlAction.speak_button:
                            // The technician side toggles the one-to-one call. An active source
                            // microphone means hang up; otherwise it opens a call to the selected
                            // participant.
                            if (FormEasyConfConnect.MainLiveAudioVideoStream.CurrentParticipant.Istechnician)
                            {
                                if (FormEasyConfConnect.MainLiveAudioVideoStream.oneToOneCall.SourceMicActive)
                                {
                                    FormEasyConfConnect.MainLiveAudioVideoStream.oneToOneCall.SourceMicActive = false;
                                    FormEasyConfConnect.MainLiveAudioVideoStream.oneToOneCall.state =
                                        ConnectionState.Disconnected;
                                }
                                else
                                {
                                    // Starting a call sets the state to Connecting, turns the
                                    // source microphone on and records the selected participant's
                                    // ID and video channel as the destination. No empty-ID check
                                    // is made here, unlike approve and waiting room.
                                    FormEasyConfConnect.MainLiveAudioVideoStream.oneToOneCall.state =
                                        ConnectionState.Connecting;
                                    FormEasyConfConnect.MainLiveAudioVideoStream.oneToOneCall.DestinationChannelID =
                                        FormEasyConfConnect.MainLiveAudioVideoStream.CurrentParticipant.VideoChannel;
                                    FormEasyConfConnect.MainLiveAudioVideoStream.oneToOneCall.SourceMicActive = true;
                                    FormEasyConfConnect.MainLiveAudioVideoStream.oneToOneCall.DestinationPersonID =
                                        ActiveTemplate.selectedParticipant.ID;
                                    FormEasyConfConnect.MainLiveAudioVideoStream.oneToOneCall.DestinationChannelID =
                                        ActiveTemplate.selectedParticipant.VideoChannel;
                                }

                                // The update is sent in both branches, so the other side learns of
                                // a hang-up as well as a new call.
                                FormEasyConfConnect.MainLiveAudioVideoStream.SendOneOnOneUpdate();
                            }
                            else
                            {
                                // A non-technician can only flip the source microphone while the
                                // call state is Connecting; in any other state the click does
                                // nothing and no update is sent.
                                if (FormEasyConfConnect.MainLiveAudioVideoStream.oneToOneCall.state ==
                                    ConnectionState.Connecting)
                                {
                                    FormEasyConfConnect.MainLiveAudioVideoStream.oneToOneCall.SourceMicActive =
                                        !FormEasyConfConnect.MainLiveAudioVideoStream.oneToOneCall.SourceMicActive;
                                    FormEasyConfConnect.MainLiveAudioVideoStream.SendOneOnOneUpdate();
                                }
                            }

                            break;

                        case EnumTouchControlAction.settings_button:
                            GalmeTo.GlobalObjects.mainDisplay.OpenSettings();
                            break;

                        case EnumTouchControlAction.join_meeting_button:
                            FormEasyConfConnect.MainLiveAudioVideoStream.JoinMeeting();
                            break;

                        case EnumTouchControlAction.leave_meeting_button:
                            GalmeTo.GlobalObjects.mainDisplay.LeaveMeeting();
                            break;

                        case EnumTouchControlAction.screenshare_button:
                            //start/stop screen share
                            if (FormEasyConfConnect.MainLiveAudioVideoStream.CurrentParticipant.ScreenShareStatus == RequestStatus.None)
                                FormEasyConfConnect.MainLiveAudioVideoStream.RequestScreenShare();
                            else
                                FormEasyConfConnect.MainLiveAudioVideoStream.UnrequestScreenShare();
                            TemplateHandler.Instance.UpdateScreen();
                            break;

                        case EnumTouchControlAction.video_output_settings_button:
                            // Both video settings buttons require ShowManageButtons on the stream
                            // channel. The output button opens the extra output screen, while the
                            // input button only shows an alert.
                            if (FormEasyConfConnect.MainLiveAudioVideoStream.StreamChannel.ShowManageButtons)
                            {
                                GalmeTo.GlobalObjects.mainDisplay.OpenExtraControlScreenOutput();
                            }

                            break;

                        case EnumTouchControlAction.video_input_settings_button:
                            if (FormEasyConfConnect.MainLiveAudioVideoStream.StreamChannel.ShowManageButtons)
                            {
                                GalmeTo.GlobalObjects.mainDisplay.mainDisplayView.ShowAlert("Extra video is not available in this app.");
                            }

                            break;
                        
                        // These actions, and any action not listed, do nothing beyond the RunOnce
                        // flag and redraw done at the top of the method.
                        case EnumTouchControlAction.provisional_button:
                            break;

                        case EnumTouchControlAction.screen_icon_button:
                            break;

                        case EnumTouchControlAction.zoom_icon_button:
                            break;

                        case EnumTouchControlAction.teams_icon_button:
                            break;

                        default:
                            break;
                    }
                    break;
            }
        }


        /// <summary>
        /// Drag and scroll events are part of the interface but are deliberately ignored, so
        /// templates handled by this listener react only to clicks.
        /// </summary>
        public void ControlDragged(ClassIconObjectPair draggedItem, Point locationInTemplate, Point previousLocationInTemplate) { }

        public void ControlScrolled(ClassIconObjectPair scrolledItem, int delta) { }
    }
}
