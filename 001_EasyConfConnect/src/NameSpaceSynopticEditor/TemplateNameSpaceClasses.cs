/*
 * Enums for the synoptic editor: control types, template kinds, view behaviors, vote filters,
 * border and image generators and seat group filters. Members take implicit values from zero in
 * declaration order, so inserting one shifts the values of all after it.
 */
using GalmeTo;
using System;
using System.Reflection;

namespace NameSpaceSynopticEditor
{
    public enum EnumControlType
    {
        Button,
        Label
    }

    public enum TemplateType
    {
        MeetingPresenter,
        Android,
        CameraNameDisplay,
        MultiButtonActions,
        All
    }

    public enum TemplateViewBehavior
    {
        Microphone,
        Voting,
        Attendance,
        DisableDelegate,
        MikeAttendance,
        DicentisSeatVotingRights,
        CameraPrepositionConfiguration
    }

    [Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    [Serializable]
    public enum VoteIndivFilter
    {
        /// <summary>
        /// none is zero, the default of an unset VoteIndivFilter.
        /// </summary>
        none,
        ByAnswer,
        ByMinority,
        HideNotVoted
    }

    public enum enumBorderGenerators
    {
        None,
        Outside,
        Rounded,
        All
    }

    public enum enumImageGenerators
    {
        Person,
        Group
    }

    public enum enumSeatBasedGroupFilter { None, groupname, countryname }
}
