using System;
using System.Collections.Generic;
using RALLAREX.SoundTools.Events;
using RALBEVAN.Events;
using RALBEVAN.RENNEDOR.Library_Objects;
using RALBEVAN.RENNEDOR.Library_Objects.BaseObjects;
using RALBEVAN.RENNEDOR.Library_Objects.LibraryEntriesRALLAREX;

namespace RALLAREX.SoundTools.Model
{

    /// <summary>
    /// Handler for a delay change that also passes the affected channel number.
    /// </summary>
    public delegate void ChannelDelayChangedEventHandler(object sender, System.EventArgs e, int channelNumber);

    /// <summary>
    /// One channel's delay, held in the library's delay entry.
    /// </summary>
    public class ChannelDelay : IEventTarget
    {
        private Boolean m_IsModified;
        private Delay m_LibraryDelay;

        public event Action Disposed = delegate { };

        public ChannelDelay(Int32 channelIndex, double ms)
        {
            ChannelIndex = channelIndex;
            m_IsModified = false;
            LoadLibraryDelay(ms);
        }

        public Int32 ChannelIndex { get; private set; }

        /// <summary>
        /// Neither the library nor the DSP data state a limit; the delay windows stop at 100 ms.
        /// </summary>
        public double MaxMilliseconds
        {
            get { return 100; }
        }

        /// <summary>
        /// As ChannelGain.DB: only a real change marks the delay modified and publishes the delay
        /// event, which the amplifier writes to the DSP, and then the read event.
        /// </summary>
        public double MS
        {
            get { return m_LibraryDelay.Milliseconds; }
            set
            {
                if (m_LibraryDelay.Milliseconds != value)
                {
                    m_LibraryDelay.Milliseconds = value;
                    IsModified = true;

                    EventBroker.Publish(new DelayEvent { DelayChannel = this.ChannelIndex, MS = this.MS }, this);
                    EventBroker.Publish(new DelayReadEvent { DelayChannel = this.ChannelIndex, MS = this.MS }, this);
                }
            }
        }

        public Boolean IsModified
        {
            get { return m_IsModified; }
            set { m_IsModified = value; }
        }

        /// <summary>
        /// Loads the library's NoDelay entry (the one SystemSetup also starts from) and writes the
        /// requested delay into it without marking it modified.
        /// </summary>
        private void LoadLibraryDelay(double ms)
        {
            m_LibraryDelay = null;

            string delayPath = Library.RootPath() + @"\Delay\NoDelay.pml";
            Delay.Deserialize(ref m_LibraryDelay, delayPath);

            m_LibraryDelay.Milliseconds = ms;
        }

        public List<BaseObject> GetBaseObjectList()
        {
            return m_LibraryDelay.GetBaseObjectList();
        }

        public void ReplaceParameterRamValues(int channelNumber, ref BaseParameterRAM parameterRam)
        {
            m_LibraryDelay.ReplaceParameterRAM(channelNumber, ref parameterRam);
        }
    }
}
