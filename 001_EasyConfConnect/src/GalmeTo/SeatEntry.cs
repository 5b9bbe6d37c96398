namespace GalmeTo
{
    /// <summary>
    /// Holds no state; only a parameterless constructor is defined.
    /// </summary>
    public class SeatEntry
    {
        public SeatEntry()
        {
        }
    }
}
