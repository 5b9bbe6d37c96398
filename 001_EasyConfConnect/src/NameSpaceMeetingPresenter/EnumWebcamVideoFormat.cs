/*
 * Lists webcam video pixel formats, with none as value zero.
 */
namespace NameSpaceMeetingPresenter
{
    public enum EnumWebcamVideoFormat
    {
        none,
        NV12, 
        YUY2,
        RGB24, 
        RGB32
    }
}
