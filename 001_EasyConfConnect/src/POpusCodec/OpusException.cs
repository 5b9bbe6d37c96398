/*
 * Exception that carries the OpusStatusCode given to its constructor, exposed read-only through
 * StatusCode alongside the message.
 */
using POpusCodec.Enums;
using System;

namespace POpusCodec
{
    public class OpusException : Exception
    {
        private OpusStatusCode _statusCode = OpusStatusCode.OK;


        public OpusStatusCode StatusCode => _statusCode;

        public OpusException(OpusStatusCode statusCode, String message)
            : base(message)
        {
            _statusCode = statusCode;
        }
    }
}
