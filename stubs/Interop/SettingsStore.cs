// Stand-in: the in-memory store behind the two settings-service stand-ins
// (NahimicSettingsIPCLib and ObnenexSettingsIPCLib), which replace the vendor's settings service.
using System;
using System.Collections.Generic;
using System.Linq;
using NAudio.CoreAudioApi;

namespace SettingsServiceStubs
{
    /// <summary>
    /// Keeps every value written, answers a Get with the stored value or else the setting's
    /// default, and tells its listeners of each setting whose value changed. Inside a batch the
    /// notifications wait for the end of the batch.
    /// </summary>
    public class SettingsStore<TSetting>
    {
        private readonly Dictionary<TSetting, object> values = new Dictionary<TSetting, object>();
        private readonly Dictionary<TSetting, float[]> floatTraits;
        private readonly List<TSetting> pending = new List<TSetting>();
        private int batchDepth;

        public event Action<TSetting> Changed;

        /// <param name="floatTraits">default, minimum and maximum of each float setting</param>
        public SettingsStore(Dictionary<TSetting, float[]> floatTraits)
        {
            this.floatTraits = floatTraits;
        }

        public bool SerializeOnWrite { get; set; }

        /// <summary>
        /// A float setting with no traits of its own ranges from 0 to 1.
        /// </summary>
        public void GetFloatTraits(TSetting setting, out float def, out float min, out float max)
        {
            float[] traits;
            if (!floatTraits.TryGetValue(setting, out traits))
                traits = new float[] { 0f, 0f, 1f };
            def = traits[0];
            min = traits[1];
            max = traits[2];
        }

        public T Get<T>(TSetting setting)
        {
            lock (values)
            {
                object value;
                if (values.TryGetValue(setting, out value) && value is T)
                    return (T)value;
            }
            if (typeof(T) == typeof(float))
            {
                float def, min, max;
                GetFloatTraits(setting, out def, out min, out max);
                return (T)(object)def;
            }
            return default(T);
        }

        public void Set(TSetting setting, object value)
        {
            lock (values)
            {
                object old;
                if (values.TryGetValue(setting, out old) && Equals(old, value))
                    return;
                values[setting] = value;
                if (!pending.Contains(setting))
                    pending.Add(setting);
            }
            if (batchDepth == 0)
                Flush();
        }

        public void BeginBatch()
        {
            batchDepth++;
        }

        public void EndBatch()
        {
            if (batchDepth > 0 && --batchDepth == 0)
                Flush();
        }

        /// <summary>
        /// A copy of every stored value, for a preset to keep.
        /// </summary>
        public Dictionary<TSetting, object> Snapshot()
        {
            lock (values)
                return new Dictionary<TSetting, object>(values);
        }

        /// <summary>
        /// Puts a snapshot back: settings it lacks return to their defaults, and every setting
        /// that changes is notified.
        /// </summary>
        public void Restore(Dictionary<TSetting, object> snapshot)
        {
            lock (values)
            {
                foreach (TSetting setting in values.Keys.Union(snapshot.Keys))
                    if (!pending.Contains(setting))
                        pending.Add(setting);
                values.Clear();
                foreach (KeyValuePair<TSetting, object> kv in snapshot)
                    values[kv.Key] = kv.Value;
            }
            if (batchDepth == 0)
                Flush();
        }

        private void Flush()
        {
            TSetting[] changed;
            lock (values)
            {
                changed = pending.ToArray();
                pending.Clear();
            }
            Action<TSetting> handler = Changed;
            if (handler != null)
                foreach (TSetting setting in changed)
                    handler(setting);
        }

        /// <summary>
        /// The peak level of the default output endpoint, mapped onto the setting's range; the
        /// minimum when there is no such endpoint.
        /// </summary>
        public float GetVUMeterEnergy(TSetting setting)
        {
            float def, min, max;
            GetFloatTraits(setting, out def, out min, out max);
            try
            {
                using (MMDeviceEnumerator enumerator = new MMDeviceEnumerator())
                {
                    MMDevice device = enumerator.GetDefaultAudioEndpoint(DataFlow.Render, Role.Multimedia);
                    return min + device.AudioMeterInformation.MasterPeakValue * (max - min);
                }
            }
            catch (Exception)
            {
                return min;
            }
        }

        /// <summary>
        /// The active render endpoints, by name.
        /// </summary>
        public static string[] GetOutputDeviceNames()
        {
            try
            {
                using (MMDeviceEnumerator enumerator = new MMDeviceEnumerator())
                {
                    return enumerator.EnumerateAudioEndPoints(DataFlow.Render, DeviceState.Active)
                        .Select(device => device.FriendlyName).ToArray();
                }
            }
            catch (Exception)
            {
                return new string[0];
            }
        }
    }
}
