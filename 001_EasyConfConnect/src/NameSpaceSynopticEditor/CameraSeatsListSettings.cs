namespace NameSpaceSynopticEditor
{
    [Serializable()]
    public class CameraSeatsListSettings
    {
    }
}
