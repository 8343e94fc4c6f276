// Stand-in for the Dolby Home Theater COM library, which can't be had here: it keeps the on/off
// state and tells its observers when the state changes.
using System.Collections.Generic;

namespace DolbyHomeTheaterCOMDllLib
{
    public enum EDolbyAPIEvents
    {
        kDD_DState_Changed
    }

    public interface IDolbyHomeTheaterObserver
    {
        void OnDolbyEvent(EDolbyAPIEvents @event);
    }

    public interface DolbyHomeTheaterCOM
    {
        void GetDolbyState(out bool bState);
        void SetDolbyState(bool bState);
        void RegisterObserver(ref IDolbyHomeTheaterObserver observer);
    }

    public class DolbyHomeTheaterCOMClass : DolbyHomeTheaterCOM
    {
        private bool m_State;
        private readonly List<IDolbyHomeTheaterObserver> m_Observers = new List<IDolbyHomeTheaterObserver>();

        public void GetDolbyState(out bool bState)
        {
            bState = m_State;
        }

        public void SetDolbyState(bool bState)
        {
            if (m_State == bState)
                return;
            m_State = bState;
            foreach (IDolbyHomeTheaterObserver observer in m_Observers.ToArray())
                observer.OnDolbyEvent(EDolbyAPIEvents.kDD_DState_Changed);
        }

        public void RegisterObserver(ref IDolbyHomeTheaterObserver observer)
        {
            m_Observers.Add(observer);
        }
    }
}
