/*
 * Holds serializable per-camera and clock-face data. CamerasHome keeps a few XML-persisted camera
 * options next to runtime-only GPU textures, frame buffers and counters, all marked XmlIgnore. Its
 * frame handler records the latest frame and raises NewVideoData for whichever code draws the
 * camera to read. ClassClockObject persists clock images as byte arrays (plus matching hash
 * arrays) and keeps decoded Image objects outside serialization, with Dispose releasing those
 * decoded images.
 */
using SharpDX.Toolkit.Graphics;
using System;
using System.Collections.Concurrent;
using SharpDX.Direct3D11;
using NAudio.Wave;
using System.Xml.Serialization;
using NAudio.CoreAudioApi;
using NAudio.Codecs;
using System.ComponentModel.Design;
using SharpDX;
using System.Diagnostics.Eventing.Reader;
using NameSpaceSynopticEditor;
using System.Drawing;
using Image = System.Drawing.Image;
using Texture2D = SharpDX.Toolkit.Graphics.Texture2D;
using GalmeTo;

namespace NameSpaceMeetingPresenter
{
    /// <summary>
    /// Object to store some camera settings that get serialized to XML
    /// </summary>
    [Serializable]
    public class CamerasHome //FORCED PUBLIC because we are serializing it
    {
        /// <summary>
        /// One of only three public fields without XmlIgnore (with FlipX and FlipY), so these are
        /// the only camera values XmlSerializer writes.
        /// </summary>
        public bool UseThisCameraInput;

        //The XML serializer cannot serialize structs with internal datagrids, so we just reference the ID number of the camera: 
        [XmlIgnore]
        public int CameraNumber;
        public bool FlipX = false;
        public bool FlipY = false;

        [XmlIgnore]
        public int VideoChannelDecodeNumber; //to which channel it is decoded (0..MaxDecodedChannels)

        [XmlIgnore]
        public ShaderResourceView IntelNV12Resource1;
        [XmlIgnore]
        public ShaderResourceView IntelNV12Resource2;

        [XmlIgnore]
        public Texture2D NV12_Texture1Y; //Luminance data = Only WithOUT Intel HW FPGA decoding

        [XmlIgnore]
        public Texture2D NV12_Texture2UV;   //UV = Only WithOUT Intel HW FPGA decoding

        [XmlIgnore]
        public Texture2D LoadedTexture; //Only used with JPG: R32G32B32A32Float type, AND NOT WITH OTHER HW

        [XmlIgnore]
        public RenderTargetView TextureRendertarget;

        [XmlIgnore]
        public Texture2D LoadedTextureYUVor24BitorY; //Y8 ONLY

        [XmlIgnore]
        public Texture2D WebcamTexture;

        [XmlIgnore]
        public bool RestartDecoders = true;

        [XmlIgnore]
        public bool lastVideoWasLQ = false;

        [XmlIgnore]
        public int LastFrameNr = 0;

        /// <summary>
        /// The frame handler only ever sets this to true, so a reader must reset it to notice the
        /// next frame.
        /// </summary>
        [XmlIgnore]
        public bool NewVideoData = false;

        [XmlIgnore]
        public bool VideoDataValid = false;

        [XmlIgnore]
        public byte[] VideoDataYUVmainFrame;

        [XmlIgnore]
        public int VideoWidth = 0;

        [XmlIgnore]
        public int VideoHeight = 0;

        [XmlIgnore]
        public Texture2D NoWebcamTexture = null;

        [XmlIgnore]
        public DateTime LastNonBlackFrameTimestamp = DateTime.Now;

        [XmlIgnore]
        public int CurrentAmountOfFrames = 0;

        [XmlIgnore]
        public int CurrentAmountOfFrames30 = 0;

        [XmlIgnore]
        public int CurrentAmountOfFrames10 = 300;

        [XmlIgnore]
        public int CurrentAmountOfFrames3 = 0;

        [XmlIgnore]
        internal VideoGrabberWrapper VideoGrabberWrap = null;

        [XmlIgnore]
        public VideoFrameEventArgs webcamEventArgs = null;

        [XmlIgnore]
        public int CurrentAmountOfFramesPerSecond = 0;

        [XmlIgnore]
        public EnumWebcamVideoFormat LastContensSubType = EnumWebcamVideoFormat.none;

        [XmlIgnore]
        internal int bufferSize = 0;

        [XmlIgnore]
        public Texture2D FreezeTexture;

        [XmlIgnore]
        public RenderTargetView FreezeTextureRendertarget;

        /// <summary>
        /// XmlSerializer needs this public parameterless constructor to rebuild the object. It
        /// reassigns values the field initializers already give.
        /// </summary>
        public CamerasHome()
        {
            UseThisCameraInput = false;



            FlipX = false; //30-1-2021
            FlipY = false;


            CameraNumber = 0;
        }

        /// <summary>
        /// Runs once per delivered frame. It keeps the event args, copies the frame size and bumps
        /// three counters. For example, two frames on a fresh object give CurrentAmountOfFrames 2,
        /// CurrentAmountOfFrames3 2 and CurrentAmountOfFrames10 302. CurrentAmountOfFrames30 and
        /// CurrentAmountOfFramesPerSecond are not touched here.
        /// </summary>
        internal void VideoGrabber_OnFrameBitmap(object sender, VideoFrameEventArgs e)
        {
            // Only the newest args are kept; each frame overwrites the reference to the previous
            // one.
            webcamEventArgs = e;

            VideoWidth = e.Width;
            VideoHeight = e.Height;

            CurrentAmountOfFrames++;
            CurrentAmountOfFrames3++;
            CurrentAmountOfFrames10++;

            NewVideoData = true;
        }

    }
}

namespace NameSpaceSynopticEditor
{
    /// <summary>
    /// Each clock part is kept twice: as bytes that are serialized, and as a decoded Image that is
    /// not.
    /// </summary>
    [Serializable]
    public class ClassClockObject //stered in an array or xml stored array
    {
        [XmlElement("ImageClockBytes")]
        public Byte[] ImageClockBytes;
        /// <summary>
        /// The hash arrays have no XmlIgnore, so they are written as XML elements named after their
        /// fields.
        /// </summary>
        public Byte[] ImageClockBytesHash;

        [XmlElement("ImageClockDialHourBytes")]
        public Byte[] ImageClockDialHourBytes;
        public Byte[] ImageClockDialHourBytesHash;

        [XmlElement("ImageClockDialMinuteBytes")]
        public Byte[] ImageClockDialMinuteBytes;
        public Byte[] ImageClockDialMinuteBytesHash;

        [XmlElement("ImageClockDialSecondBytes")]
        public Byte[] ImageClockDialSecondBytes;
        public Byte[] ImageClockDialSecondBytesHash;

        [XmlElement("ImageClockTopBytes")]
        public Byte[] ImageClockTopBytes;
        public Byte[] ImageClockTopBytesHash;

        /// <summary>
        /// NonSerialized and XmlIgnore keep the decoded images out of both binary and XML
        /// serialization, so after loading they are null until rebuilt from the byte arrays.
        /// </summary>
        [NonSerialized]
        [XmlIgnore]
        public System.Drawing.Image ImageClock;
        [NonSerialized]
        [XmlIgnore]
        public System.Drawing.Image ImageClockDialHour;
        [NonSerialized]
        [XmlIgnore]
        public System.Drawing.Image ImageClockDialMinute;
        [NonSerialized]
        [XmlIgnore]
        public System.Drawing.Image ImageClockDialSecond;
        [NonSerialized]
        [XmlIgnore]
        public System.Drawing.Image ImageClockTop;

        public int PercentageShiftHour = 15;
        public int PercentageShiftMinute = 15;
        public int PercentageShiftSecond = 15;
        public int PercentageShiftSizeTop = 15;

        public bool EnableHour = true; //enable or disable showing the hands of a specific clock
        public bool EnableMinute = true;
        public bool EnableSecond = true;
        public bool EnableTop = true;

        /// <summary>
        /// Parameterless constructor required by XmlSerializer; fields keep their declared
        /// defaults.
        /// </summary>
        public ClassClockObject()
        {
        }

        /// <summary>
        /// A plain method, not an IDisposable implementation, so a using block won't call it;
        /// callers must invoke it themselves. Each image is null-checked before disposal, and the
        /// byte arrays are left intact so the images can be rebuilt.
        /// </summary>
        public void Dispose()
        {
            if (ImageClock != null)
            {
                ImageClock.Dispose();
            }

            if (ImageClockDialHour != null)
            {
                ImageClockDialHour.Dispose();
            }

            if (ImageClockDialMinute != null)
            {
                ImageClockDialMinute.Dispose();
            }

            if (ImageClockDialSecond != null)
            {
                ImageClockDialSecond.Dispose();
            }

            if (ImageClockTop != null)
            {
                ImageClockTop.Dispose();
            }

            // Nulling the fields after disposal makes a second Dispose call do nothing instead of
            // disposing the same images again.
            ImageClock = null;
            ImageClockDialHour = null;
            ImageClockDialMinute = null;
            ImageClockDialSecond = null;
            ImageClockTop = null;
        }

    }
}
