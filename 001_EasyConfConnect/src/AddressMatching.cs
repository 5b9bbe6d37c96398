/*
 * Checks whether an IP address's family equals a settable expected family, and defines a plain
 * two-float planar delta with a positional constructor.
 */
using System.Net;
using System.Net.Sockets;

public static class AddressMatching
{
    internal sealed class FamilyMatcher
    {
        public AddressFamily ExpectedFamily;

        internal bool MatchesFamily(IPAddress address)
        {
            return address.AddressFamily == ExpectedFamily;
        }
    }
}

public struct PlanarDelta
{
    public float X, Y;

    public PlanarDelta(float a, float b)
    {
        X = a;
        Y = b;
    }
}
