using System;

namespace GalmeTo
{
    /// <summary>
    /// A command for the camera client, sent to the video server as a CAMERA_CONTROLS payload.
    /// </summary>
    [Serializable]
    public class CamClientCommandsStructure
    {
        public EnumCameraClientControlCOmmands Command;
        /// <summary>
        /// For VIDEO_IS_LIVE: whether this presenter's video is live.
        /// </summary>
        public bool IsLive;

        public CamClientCommandsStructure()
        {
        }

        public CamClientCommandsStructure(EnumCameraClientControlCOmmands command)
        {
            Command = command;
        }
    }

    public enum EnumCameraClientControlCOmmands
    {
        VIDEO_IS_LIVE
    }
}
