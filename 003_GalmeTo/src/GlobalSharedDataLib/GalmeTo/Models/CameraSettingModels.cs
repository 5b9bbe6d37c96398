using System;

namespace GlobalSharedDataLib.GalmeTo.Models
{
    [Serializable]
    public class AudioInputs
    {
    }

    [Serializable]
    public class BoschHDsingleCamSettingBase
    {
        public bool IsFixedCamera { get; set; }
    }
}
