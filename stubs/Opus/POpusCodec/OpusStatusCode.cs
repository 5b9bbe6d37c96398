// Stand-in for POpusCodec's OpusStatusCode (not served here), not the real library; only the value
// that EasyConfConnect uses (001's POpusCodec/OpusException.cs). Values are libopus' status codes.
namespace POpusCodec.Enums
{
    public enum OpusStatusCode
    {
        OK = 0
    }
}
