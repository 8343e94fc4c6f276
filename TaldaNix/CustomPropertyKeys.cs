using System;
using NAudio.CoreAudioApi;

namespace TaldaNix
{
    /// <summary>
    /// Key for the endpoint's filter name, which AudioDevice reads to type and filter devices.
    /// Property id 1 of this set holds the endpoint's KS filter path.
    /// </summary>
    public static class CustomPropertyKeys
    {
        public static readonly PropertyKey PKEY_AudioEngine_FilterName = new PropertyKey(new Guid(0x233164c8, 0x1b2c, 0x4c7d, 0xbc, 0x68, 0xb6, 0x71, 0x68, 0x7a, 0x25, 0x67), 1);
    }
}
