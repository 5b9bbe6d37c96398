/*
 * Holds three pieces for the display and touch-control layer: a graphics device manager that
 * narrows the adapter list before ranking, a plain pair of integers, and a listener that turns
 * clicks on icons into meeting actions. The device manager runs inside the toolkit's own device
 * selection and drops adapters whose description lacks a chosen substring. The click listener
 * reads and changes shared static state on FormEasyConfConnect, TemplateHandler, SynopticCanvas
 * and the global settings. It then asks TemplateHandler to redraw so the screen shows the change.
 */
using SharpDX.Toolkit.Graphics;
using System;
using System.Collections.Generic;
using SharpDX.Toolkit;
using SharpDX;
using NameSpaceSynopticEditor;
using EasyConfConnect;

/// <summary>
/// Restricts device selection to adapters whose description contains a given text, matched
/// case-insensitively, and never leaves the candidate list empty.
/// </summary>
public sealed class AdapterFilterDeviceManager : GraphicsDeviceManager
{
    /// <summary>
    /// Default substring, replaced by whatever the constructor receives.
    /// </summary>
    private string _deviceDescriptionNeedle = "Microsoft Basic Render Driver";

    public AdapterFilterDeviceManager(Game game, string deviceDescriptionNeedle) : base(game)
    {
        _deviceDescriptionNeedle = deviceDescriptionNeedle;
    }

    /// <summary>
    /// Runs in two passes so the list is not changed while it is being indexed: first it collects
    /// each device whose adapter description does not contain the substring, then it removes those
    /// only while more than one device remains. Example: with [A, M, C] where only M matches, A and
    /// C are removed and only M is ranked. With [A, B, C] and no match, A and B go and C survives,
    /// because the count has dropped to one.
    /// </summary>
    protected override void RankDevices(List<GraphicsDeviceInformation> foundDevices)
    {
        List<GraphicsDeviceInformation> foundBadDevices = new List<GraphicsDeviceInformation>();

        for (int i = 0; i < foundDevices.Count; i++)
        {
            if (!foundDevices[i].Adapter.Description.Description.ToLower().Contains(_deviceDescriptionNeedle.ToLower()))
            {
                foundBadDevices.Add(foundDevices[i]);
            }
        }

        foreach (GraphicsDeviceInformation deviceInformation in foundBadDevices)
        {
            if (foundDevices.Count > 1)
            {
                foundDevices.Remove(deviceInformation);
            }
        }

        // The toolkit's own ranking then orders whatever survived the filter.
        base.RankDevices(foundDevices);
    }
}

/// <summary>
/// Two integers carried by value; the constructor's parameters share the field names, so the fields
/// are assigned through this.
/// </summary>
public struct IntPair
{
    public int First;
    public int Second;
    public IntPair(int First, int Second)
    {
        this.First = First;
        this.Second = Second;
    }
}

internal sealed class IconDropHandler : IMouseEventListener
{
    /// <summary>
    /// Dispatches on the clicked icon's drag-drop type and, for menu icons, on its touch-control
    /// action. Most actions change shared state on the live stream or the settings and then call
    /// UpdateScreen so the display catches up. Any exception raised along the way is caught and
    /// discarded, so a failing action stops where it failed and the click is otherwise ignored.
    /// </summary>
    public void ControlClicked(ClassIconObjectPair myIconObjectPair)
    {
        try
        {
            // The pair is flagged and the screen redrawn before any action runs, so both happen
            // even when the action later throws.
            myIconObjectPair.RunOnce = true;
            TemplateHandler.Instance.UpdateScreen();

            switch (myIconObjectPair.iconobject.type)
            {
                case GlobalSharedDataLib.GalmeTo.Models.Enums.EnumDragDropType.EnumDragDropTypeChannelDown:
                    // Channel arrows act only when pinned to the channel list box; a null
                    // PinnedObject makes the comparison false and the click does nothing.
                    if (myIconObjectPair.PinnedObject?.iconobject.type == GlobalSharedDataLib.GalmeTo.Models.Enums.EnumDragDropType.EnumDragDropTypeListBoxChannels)
                    {
                        // Channel 0 is the lower bound, so a click there changes nothing.
                        if (EasyConfConnectLibV2.Net.Models.GlobalObjects.topSettings.applicationSettings.ChannelNumber != 0)
                        {
                            EasyConfConnectLibV2.Net.Models.GlobalObjects.topSettings.applicationSettings.ChannelNumber--;
                            // The change flag is set only when the number actually moved, so a
                            // click at a bound leaves the stream as it is.
                            FormEasyConfConnect.MainLiveAudioVideoStream.StreamChannel.DoChangeChannel = true;
                            TemplateHandler.Instance.UpdateScreen();
                        }
                    }
                    break;
                case GlobalSharedDataLib.GalmeTo.Models.Enums.EnumDragDropType.EnumDragDropTypeChannelUp:
                    if (myIconObjectPair.PinnedObject?.iconobject.type == GlobalSharedDataLib.GalmeTo.Models.Enums.EnumDragDropType.EnumDragDropTypeListBoxChannels)
                    {
                        // The upper bound is inclusive: with AmountOfTranslationChannels = 3,
                        // channel 2 becomes 3, and a click at 3 changes nothing.
                        if (EasyConfConnectLibV2.Net.Models.GlobalObjects.topSettings.applicationSettings.ChannelNumber < EasyConfConnectLibV2.Net.Models.GlobalObjects.AmountOfTranslationChannels)
                        {
                            EasyConfConnectLibV2.Net.Models.GlobalObjects.topSettings.applicationSettings.ChannelNumber++;
                            FormEasyConfConnect.MainLiveAudioVideoStream.StreamChannel.DoChangeChannel = true;
                            TemplateHandler.Instance.UpdateScreen();
                        }
                    }
                    break;
                case GlobalSharedDataLib.GalmeTo.Models.Enums.EnumDragDropType.EnumDragDropTypeListBoxProperty:
                    // A property list icon casts its own Value as the vote.
                    TemplateHandler.Instance.CastVote(myIconObjectPair.iconobject.Value);
                    break;
                case GlobalSharedDataLib.GalmeTo.Models.Enums.EnumDragDropType.EnumDragDropTypeListBoxRoll:
                case GlobalSharedDataLib.GalmeTo.Models.Enums.EnumDragDropType.EnumDragDropTypeListBoxVoting:
                    _ =myIconObjectPair.iconobject.type;
                    // Any missing link in the chain to the voting activity counts as None.
                    var activityType = (FormEasyConfConnect.MainLiveAudioVideoStream.StreamChannel.myIdentity.initialMeetingConditions?.votingActivity?.Type ?? GalmeTo.EnumActivityType.None);
                    // Roll and voting icons switch to their TemplateID when the activity is
                    // voting, election or absent; any other activity type leaves the template
                    // unchanged.
                    if ((activityType == GalmeTo.EnumActivityType.Voting || activityType == GalmeTo.EnumActivityType.Election) || (activityType == GalmeTo.EnumActivityType.None))
                    {
                        TemplateHandler.Instance.ChangeTemplate(myIconObjectPair.iconobject.TemplateID);
                    }
                    break;
                case GlobalSharedDataLib.GalmeTo.Models.Enums.EnumDragDropType.EnumDragDropTypeListBoxMenu:
                    switch (myIconObjectPair.iconobject.Action)
                    {
                        case NameSpaceMeetingPresenter.EnumTouchControlAction.EnumTouchControlActionRequestQueueMicrophone:
                            // Requests the microphone when there is no request status yet; any
                            // other status withdraws it, so repeated clicks alternate.
                            if (FormEasyConfConnect.MainLiveAudioVideoStream.CurrentParticipant.MicrophoneStatus == GlobalSharedDataLib.GalmeTo.Models.Enums.RequestStatus.RequestStatus_None)
                            {
                                FormEasyConfConnect.MainLiveAudioVideoStream.RequestMicrophone();
                            }
                            else
                            {
                                FormEasyConfConnect.MainLiveAudioVideoStream.UnrequestMicrophone();
                            }
                            break;
                        case NameSpaceMeetingPresenter.EnumTouchControlAction.EnumTouchControlActionRun:
                            // The Run action mutes or unmutes the camera, and the technical-break
                            // action below mutes or unmutes the microphone; both redraw
                            // afterwards.
                            FormEasyConfConnect.main.ToggleMuteCamera();
                            TemplateHandler.Instance.UpdateScreen();
                            break;
                        case NameSpaceMeetingPresenter.EnumTouchControlAction.EnumTouchControlActionStartTechnicalBreak:
                            AudioInputControl.ToggleMicMute();
                            TemplateHandler.Instance.UpdateScreen();
                            break;
                        case NameSpaceMeetingPresenter.EnumTouchControlAction.EnumTouchControlActionRequestQueueSpeaking:
                            // Raises the hand when it is down and lowers it otherwise.
                            if (FormEasyConfConnect.MainLiveAudioVideoStream.CurrentParticipant.RaiseHandStatus == false)
                            {
                                FormEasyConfConnect.MainLiveAudioVideoStream.RaiseHand();
                            }
                            else
                            {
                                FormEasyConfConnect.MainLiveAudioVideoStream.LowerHand();
                            }
                            break;
                        case NameSpaceMeetingPresenter.EnumTouchControlAction.EnumTouchControlActionTetchnicalDelegate2Participant:
                            // Only a technician with a selected participant, whose ID is not
                            // Guid.Empty, can approve that participant.
                            if (FormEasyConfConnect.MainLiveAudioVideoStream.CurrentParticipant.Istechnician == true)
                            {
                                if (SynopticCanvas.currentParticipant.ID != Guid.Empty)
                                {
                                    FormEasyConfConnect.MainLiveAudioVideoStream.ApproveDelegate(SynopticCanvas.currentParticipant.ID);

                                    // After approval the one-to-one call is closed on this side:
                                    // the source microphone goes off, the state becomes Filled,
                                    // and SendOneOnOneUpdate publishes the result.
                                    FormEasyConfConnect.MainLiveAudioVideoStream.oneToOneCall.SourceMicActive = false;
                                    FormEasyConfConnect.MainLiveAudioVideoStream.oneToOneCall.state = GlobalSharedDataLib.GalmeTo.Models.Enums.ConnectionState.ConnectionState_Filled;

                                    FormEasyConfConnect.MainLiveAudioVideoStream.SendOneOnOneUpdate();
                                }
                            }
                            break;
                        case NameSpaceMeetingPresenter.EnumTouchControlAction.EnumTouchControlActionTetchnicalDelegate2WaitingRoom:
                            // Same guards as above: the current participant must be a technician
                            // and a participant must be selected.
                            if (FormEasyConfConnect.MainLiveAudioVideoStream.CurrentParticipant.Istechnician == true)
                            {
                                if (SynopticCanvas.currentParticipant.ID != Guid.Empty)
                                {
                                    FormEasyConfConnect.MainLiveAudioVideoStream.SendDelegateToWaitingRoom(SynopticCanvas.currentParticipant.ID);
                                }
                            }
                            break;
                        case NameSpaceMeetingPresenter.EnumTouchControlAction.EnumTouchControlActionTechnicalClearParticipant:
                            // Passes a newly constructed participant to the selection handler,
                            // replacing the current selection.
                            SynopticCanvas.OnParticipantSelected(new EasyConfConnectLibV2.Net.Models.Api.Participant());
                            break;
                        case NameSpaceMeetingPresenter.EnumTouchControlAction.EnumTouchControlActionOneOnOne:
                            // Technicians open or end a one-to-one call with the selected
                            // participant; other participants may only toggle their own microphone
                            // while the call is in Converse state, and any other state leaves them
                            // unable to change anything.
                            if (FormEasyConfConnect.MainLiveAudioVideoStream.CurrentParticipant.Istechnician == true)
                            {
                                // An active source microphone means a call is running, so this
                                // click ends it by turning the microphone off and setting Filled.
                                if (FormEasyConfConnect.MainLiveAudioVideoStream.oneToOneCall.SourceMicActive)
                                {
                                    FormEasyConfConnect.MainLiveAudioVideoStream.oneToOneCall.SourceMicActive = false;
                                    FormEasyConfConnect.MainLiveAudioVideoStream.oneToOneCall.state = GlobalSharedDataLib.GalmeTo.Models.Enums.ConnectionState.ConnectionState_Filled;
                                }
                                else
                                {
                                    FormEasyConfConnect.MainLiveAudioVideoStream.oneToOneCall.state = GlobalSharedDataLib.GalmeTo.Models.Enums.ConnectionState.ConnectionState_Converse;
                                    // DestinationChannelID is assigned twice; the later assignment
                                    // wins, so the call targets the selected participant's video
                                    // channel.
                                    FormEasyConfConnect.MainLiveAudioVideoStream.oneToOneCall.DestinationChannelID = FormEasyConfConnect.MainLiveAudioVideoStream.CurrentParticipant.VideoChannel;
                                    FormEasyConfConnect.MainLiveAudioVideoStream.oneToOneCall.SourceMicActive = true;
                                    FormEasyConfConnect.MainLiveAudioVideoStream.oneToOneCall.DestinationPersonID = SynopticCanvas.currentParticipant.ID;
                                    FormEasyConfConnect.MainLiveAudioVideoStream.oneToOneCall.DestinationChannelID = SynopticCanvas.currentParticipant.VideoChannel;
                                }
                                // Technician changes are published whichever branch ran.
                                FormEasyConfConnect.MainLiveAudioVideoStream.SendOneOnOneUpdate();
                            }
                            else
                            {
                                if (FormEasyConfConnect.MainLiveAudioVideoStream.oneToOneCall.state == GlobalSharedDataLib.GalmeTo.Models.Enums.ConnectionState.ConnectionState_Converse)
                                {
                                    FormEasyConfConnect.MainLiveAudioVideoStream.oneToOneCall.SourceMicActive = !FormEasyConfConnect.MainLiveAudioVideoStream.oneToOneCall.SourceMicActive;
                                    FormEasyConfConnect.MainLiveAudioVideoStream.SendOneOnOneUpdate();
                                }
                            }
                            break;
                        case NameSpaceMeetingPresenter.EnumTouchControlAction.EnumTouchControlActionMenu:
                            FormEasyConfConnect.main.OpenSettings();
                            break;
                        case NameSpaceMeetingPresenter.EnumTouchControlAction.EnumTouchControlActionZoomIn:
                            FormEasyConfConnect.MainLiveAudioVideoStream.JoinMeeting();
                            break;
                        case NameSpaceMeetingPresenter.EnumTouchControlAction.EnumTouchControlActionZoomOut:
                            FormEasyConfConnect.main.LeaveMeeting();
                            break;
                        case NameSpaceMeetingPresenter.EnumTouchControlAction.EnumTouchControlActionRequestQueueScreenshare:
                            // A new screen-share request also shows the screen grid, while
                            // withdrawing does not; the screen is redrawn in both cases.
                            if (FormEasyConfConnect.MainLiveAudioVideoStream.CurrentParticipant.ScreenShareStatus == GlobalSharedDataLib.GalmeTo.Models.Enums.RequestStatus.RequestStatus_None)
                            {
                                FormEasyConfConnect.MainLiveAudioVideoStream.RequestScreenShare();
                                FormEasyConfConnect.main.ShowScreenGrid();
                            }
                            else
                            {
                                FormEasyConfConnect.MainLiveAudioVideoStream.UnrequestScreenShare();
                            }
                            TemplateHandler.Instance.UpdateScreen();
                            break;
                        case NameSpaceMeetingPresenter.EnumTouchControlAction.EnumTouchControlActionScreenManageMinus:
                            // Both screen-manage actions do nothing unless the stream channel
                            // shows its manage buttons; the plus action only shows an alert.
                            if (FormEasyConfConnect.MainLiveAudioVideoStream.StreamChannel.ShowManageButtons)
                            {
                                FormEasyConfConnect.main.OpenExtraControlScreenOutput();
                            }
                            break;
                        case NameSpaceMeetingPresenter.EnumTouchControlAction.EnumTouchControlActionScreenManagePlus:
                            if (FormEasyConfConnect.MainLiveAudioVideoStream.StreamChannel.ShowManageButtons)
                            {
                                FormEasyConfConnect.main.mainDisplayView.ShowAlert("Extra video is not available in this app.");
                            }
                            break;
                        // These actions are accepted with no effect.
                        case NameSpaceMeetingPresenter.EnumTouchControlAction.EnumTouchControlActionEmpty:
                            break;
                        case NameSpaceMeetingPresenter.EnumTouchControlAction.EnumTouchControlActionNA:
                            break;
                        case NameSpaceMeetingPresenter.EnumTouchControlAction.EnumTouchControlActionTouchRight:
                            break;
                        case NameSpaceMeetingPresenter.EnumTouchControlAction.EnumTouchControlActionTouchLeft:
                            break;
                    }
                    break;
            }
        }
        catch { }
    }

    #region Not implemented
    public void ControlDragged(ClassIconObjectPair iconObject, System.Drawing.Point From, System.Drawing.Point To) { }
    #endregion

    #region Not implemented
    public void ControlScrolled(ClassIconObjectPair iconObject, int parameter) { }
    #endregion
}
