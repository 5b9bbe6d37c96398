/*
 * Settings and runtime video state for one camera input. With XmlSerializer only
 * UseThisCameraInput, FlipX and FlipY are written; every other field is XmlIgnore, so after
 * loading they hold their initial values: 0, false, or true for RestartDecoders.
 */
using System.Reflection;
using System.Xml.Serialization;
using static NameSpaceMeetingPresenter.globalConst;
using static NameSpaceSynopticEditor.HandleSynopticEditForm;
using static NameSpaceSynopticEditor.WdSynopticEditor;

namespace NameSpaceMeetingPresenter
{
    [System.Reflection.Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    [Serializable]
    public class CamerasHome
    {
        public bool UseThisCameraInput;

        [XmlIgnore]
        public int CameraNumber;

        [XmlIgnore]
        public int VideoChannelDecodeNumber;

        public bool FlipX = false;

        public bool FlipY = false;

        [XmlIgnore]
        public bool RestartDecoders = true;

        [XmlIgnore]
        public int LastFrameNr = 0;

        [XmlIgnore]
        public bool NewVideoData = false;

        [XmlIgnore]
        public bool VideoDataValid = false;

        [XmlIgnore]
        public int VideoWidth = 0;

        [XmlIgnore]
        public int VideoHeight = 0;

        /// <summary>
        /// Repeats the field initializers and sets CameraNumber to 0, so a new instance starts with
        /// the input unused and no flipping.
        /// </summary>
        public CamerasHome()
        {
            UseThisCameraInput = false;
            FlipX = false;
            FlipY = false;
            CameraNumber = 0;
        }
    }
}
