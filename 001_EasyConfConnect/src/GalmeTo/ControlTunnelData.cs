using GlobalSharedDataLib.GalmeTo.Models.Enums;

namespace GalmeTo
{
    /// <summary>
    /// A touch on the remote application's window, in the pixels of its frame.
    /// </summary>
    internal class TouchCoordinates
    {
        internal int X;
        internal int Y;
        internal enumTouchMethod touchMethod;

        internal TouchCoordinates(int x, int y, enumTouchMethod touchMethod)
        {
            X = x;
            Y = y;
            this.touchMethod = touchMethod;
        }
    }

    /// <summary>
    /// An ID card status queued for the control tunnel (StreamSession.QueueIdCardStatus).
    /// </summary>
    public class IDcardStatus
    {
    }

    /// <summary>
    /// The contents of a file picked for the remote application, sent back with ExcelImport.
    /// </summary>
    [Serializable]
    public class ExcelImportClass
    {
    }

    /// <summary>
    /// One icon of the remote application's layout, as the control tunnel lists them
    /// (IconObjects).
    /// </summary>
    [Serializable]
    public class ClassSimplifiedIconObjectBase
    {
    }

    /// <summary>
    /// An entry of the control tunnel's list of local streams (StreamSession.localStreams).
    /// </summary>
    public class LocalStreams
    {
    }
}
