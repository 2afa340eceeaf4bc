/*
 * Wraps a library Gain loaded from the Flat.pml preset under the library root, and tracks a
 * channel index and whether Name or DB has changed. Construction replaces the fresh Gain with the
 * deserialized preset and then applies the requested dB. Setting DB to a new value marks the
 * object modified and publishes a GainEvent and a GainReadEvent through EventBroker. The remaining
 * methods pass object lists, parameter lists and parameter RAM through to the wrapped Gain.
 */
using System;
using System.Collections.Generic;
using RALBEVAN.Framework.Commands;
using RALBEVAN.RENNEDOR.Library_Objects.BaseObjects;
using RALBEVAN.Dsp;
using RALLAREX.SoundTools.Events;
using RALBEVAN.Events;
using RALBEVAN.RENNEDOR.Library_Objects;
using RALBEVAN.RENNEDOR.Library_Objects.LibraryEntriesRALLAREX;
using RALBEVAN.Framework;

namespace RALLAREX.SoundTools.Model
{
    public class ChannelGain : IEventTarget
    {
        private Boolean m_IsModified;
        private Gain m_LibraryGain;

        /// <summary>
        /// Event for when this object is disposed.
        /// </summary>
        public event Action Disposed = delegate { };

        public static ChannelGain CreateChannelGain(int channelIndex, double db)
        {
            return new ChannelGain(channelIndex, db);
        }

        public ChannelGain(Int32 channelIndex, double db)
        {
            ChannelIndex = channelIndex;
            m_IsModified = false;
            // LoadLibraryGain discards this instance: it nulls the field and lets Deserialize fill
            // it through the ref.
            m_LibraryGain = new Gain();
            LoadLibraryGain(db);          
        }

        #region Properties
        public virtual Int32 ChannelIndex { get; private set; }

        public String Name
        {
            get { return m_LibraryGain.Name; }
            set
            {
                // A null current name counts as a change, so assigning null to a null name still
                // sets IsModified.
                if (m_LibraryGain.Name == null || (m_LibraryGain.Name != value))
                {
                    m_LibraryGain.Name = value;
                    IsModified = true;
                } 
            }
        }

        public Double DB
        {
            get { return m_LibraryGain.DB; }
            set
            {
                // The doubles are compared exactly, so assigning the same value publishes nothing
                // and leaves IsModified unchanged.
                if (m_LibraryGain.DB != value)
                {
                    m_LibraryGain.DB = value;
                    IsModified = true;

                    // pubish events
                    GainEvent uiGainEvent = new GainEvent { GainChannel = this.ChannelIndex, DB = this.DB };
                    EventBroker.Publish(uiGainEvent, this);

                    GainReadEvent gainReadEvent = new GainReadEvent { GainChannel = this.ChannelIndex, DB = this.DB };
                    EventBroker.Publish(gainReadEvent, this);
                }
            }
        }

        public String ShortName
        {
            get { return m_LibraryGain.ShortName; }
        }

        public Boolean IsModified
        {
            get { return m_IsModified; }
            set { m_IsModified = value; }
        }
        #endregion

        private void LoadLibraryGain(double DB)
        {
            m_LibraryGain = null;

            string gainPath = Library.RootPath() + @"\Gain\Flat.pml";
            Gain.Deserialize(ref m_LibraryGain, gainPath);

            // The caller's value overrides the preset's stored level. Because this writes the
            // library object directly and not through the DB property, no events fire and
            // IsModified stays false.
            m_LibraryGain.DB = DB;

        }

        public List<BaseObject> GetBaseObjectList()
        {
            return m_LibraryGain.GetBaseObjectList();
        }

        public List<BaseParameter> GetParameterList(int channelNumber)
        {
            return m_LibraryGain.GetParameterList(channelNumber);
        }

        public void ReplaceParameterRamValues(int channelNumber, ref BaseParameterRAM parameterRam)
        {
            m_LibraryGain.ReplaceParameterRAM(channelNumber, ref parameterRam);
        }
    }
}
