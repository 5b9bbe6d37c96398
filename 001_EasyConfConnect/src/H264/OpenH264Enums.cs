// Enums of the OpenH264 C API (codec_app_def.h), with the library's values.
namespace H264
{
    /// <summary>EUsageType: what the encoder is tuned for.</summary>
    internal enum EUsageType
    {
        CAMERA_VIDEO_REAL_TIME = 0,
        SCREEN_CONTENT_REAL_TIME = 1,
        CAMERA_VIDEO_NON_REAL_TIME = 2,
        SCREEN_CONTENT_NON_REAL_TIME = 3,
        INPUT_CONTENT_TYPE_ALL = 4,
    }

    /// <summary>RC_MODES: rate control.</summary>
    internal enum RC_MODES
    {
        RC_QUALITY_MODE = 0,
        RC_BITRATE_MODE = 1,
        RC_BUFFERBASED_MODE = 2,
        RC_TIMESTAMP_MODE = 3,
        RC_BITRATE_MODE_POST_SKIP = 4,
        RC_OFF_MODE = -1,
    }

    /// <summary>ENCODER_OPTION: the option ids of SetOption/GetOption.</summary>
    internal enum ENCODER_OPTION
    {
        ENCODER_OPTION_DATAFORMAT = 0,
        ENCODER_OPTION_IDR_INTERVAL,
        ENCODER_OPTION_SVC_ENCODE_PARAM_BASE,
        ENCODER_OPTION_SVC_ENCODE_PARAM_EXT,
        ENCODER_OPTION_FRAME_RATE,
        ENCODER_OPTION_BITRATE,
        ENCODER_OPTION_MAX_BITRATE,
        ENCODER_OPTION_INTER_SPATIAL_PRED,
        ENCODER_OPTION_RC_MODE,
        ENCODER_OPTION_RC_FRAME_SKIP,
        ENCODER_PADDING_PADDING,
        ENCODER_OPTION_PROFILE,
        ENCODER_OPTION_LEVEL,
        ENCODER_OPTION_NUMBER_REF,
        ENCODER_OPTION_DELIVERY_STATUS,
        ENCODER_LTR_RECOVERY_REQUEST,
        ENCODER_LTR_MARKING_FEEDBACK,
        ENCODER_LTR_MARKING_PERIOD,
        ENCODER_OPTION_LTR,
        ENCODER_OPTION_COMPLEXITY,
        ENCODER_OPTION_ENABLE_SSEI,
        ENCODER_OPTION_ENABLE_PREFIX_NAL_ADDING,
        ENCODER_OPTION_SPS_PPS_ID_STRATEGY,
        ENCODER_OPTION_CURRENT_PATH,
        ENCODER_OPTION_DUMP_FILE,
        ENCODER_OPTION_TRACE_LEVEL,
        ENCODER_OPTION_TRACE_CALLBACK,
        ENCODER_OPTION_TRACE_CALLBACK_CONTEXT,
        ENCODER_OPTION_GET_STATISTICS,
        ENCODER_OPTION_STATISTICS_LOG_INTERVAL,
        ENCODER_OPTION_IS_LOSSLESS_LINK,
        ENCODER_OPTION_BITS_VARY_PERCENTAGE,
    }

    /// <summary>EVideoFrameType: the kind of frame EncodeFrame produced.</summary>
    internal enum FrameType
    {
        videoFrameTypeInvalid = 0,
        videoFrameTypeIDR = 1,
        videoFrameTypeI = 2,
        videoFrameTypeP = 3,
        videoFrameTypeSkip = 4,
        videoFrameTypeIPMixed = 5,
    }
}
