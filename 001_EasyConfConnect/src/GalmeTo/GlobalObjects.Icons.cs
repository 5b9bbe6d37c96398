namespace GalmeTo
{
    public static partial class GlobalObjects
    {
        /// <summary>
        /// The settings the meeting icons read.
        /// </summary>
        public static class Settings
        {
            /// <summary>
            /// True while the participant is to wait before joining: the join button is disabled and
            /// shows "Waiting before joining". Nothing sets it yet, so joining follows the approval alone.
            /// </summary>
            public static bool WaitingBeforeJoining;
        }
    }
}
