/*
 * Holds a channel index and two library Gain entries, a normal one and a bridged one, both read
 * from the Flat gain template with the bridged entry 6 dB lower. Setting DB updates both entries,
 * marks the object modified and publishes GainEvent and GainReadEvent through EventBroker. The
 * remaining methods forward parameter lists and parameter RAM updates to one entry or the other,
 * so the bridged variants never touch the normal entry.
 */
using RALBEVAN.RENNEDOR.Library_Objects;
using System;
using System.Collections.Generic;
using RALBEVAN.RENNEDOR.Library_Objects.BaseObjects;
using RALBEVAN.Events;
using RALLAREX.SoundTools.Events;

namespace RALLAREX.SoundTools.Model
{
    public class RallarexChannelGain : IEventTarget
    {
        private bool m_IsModified;
        private RALBEVAN.RENNEDOR.Library_Objects.LibraryEntriesRALLAREX.Gain m_LibraryGain;
        private RALBEVAN.RENNEDOR.Library_Objects.LibraryEntriesRALLAREX.Gain m_LibraryGainBridged;

        /// <summary>
        /// Starts with an empty handler, so the event is non-null even with no subscribers.
        /// </summary>
        public event System.Action Disposed = () => { };

        public static RallarexChannelGain CreateChannelGain(int channelIndex, double db)
        {
            return new RallarexChannelGain(channelIndex, db);
        }

        public RallarexChannelGain(int channelIndex, double db)
        {
            this.ChannelIndex = channelIndex;
            m_IsModified = false;

            m_LibraryGain = new RALBEVAN.RENNEDOR.Library_Objects.LibraryEntriesRALLAREX.Gain();
            m_LibraryGainBridged = new RALBEVAN.RENNEDOR.Library_Objects.LibraryEntriesRALLAREX.Gain();

            // LoadLibraryGain writes DB on the entries directly rather than through the DB
            // property, so construction publishes no events and leaves IsModified false.
            LoadLibraryGain(db);
        }

        /// <summary>
        /// Assigned only by the constructor.
        /// </summary>
        public virtual int ChannelIndex { get; private set; }
        
        public string Name
        {
            get { return m_LibraryGain.Name; }
            set
            {
                // Same rule as ChannelCompensation.Name: a null current name always marks the
                // object modified.
                if ((m_LibraryGain.Name == null) || (m_LibraryGain.Name != value))
                {
                    m_LibraryGain.Name = value;
                    IsModified = true;
                }
            }
        }

        public double DB
        {
            get { return m_LibraryGain.DB; }
            set
            {
                // An unchanged value returns without events and without marking the object
                // modified.
                if (m_LibraryGain.DB != value)
                {
                    m_LibraryGain.DB = value;
                    // Setting 3 dB writes -3 dB to the bridged entry.
                    m_LibraryGainBridged.DB = value - 6.0;
                    IsModified = true;

                    // Gain Events
                    EventBroker.Publish(new GainEvent { GainChannel = this.ChannelIndex, DB = DB }, this);
                    // Both events carry the channel index and the new value, read back through the
                    // getter after both entries are updated.
                    EventBroker.Publish(new GainReadEvent { GainChannel = this.ChannelIndex, DB = DB }, this);
                }
            }
        }

        public string ShortName
        {
            get { return m_LibraryGain.ShortName; }
        }

        /// <summary>
        /// A plain flag, set to true by the Name and DB setters; nothing here sets it back to
        /// false.
        /// </summary>
        public bool IsModified
        {
            get { return m_IsModified; }
            set { m_IsModified = value; }
        }

        private void LoadLibraryGain(double DB)
        {
            m_LibraryGain = null;
            m_LibraryGainBridged = null;

            // FLAT is used as a base for gain as it ensures that
            // the neccesary parameters are in place. We will
            // update the values of the parameters DB and DB_BRIDGE

            string filename = RALBEVAN.RENNEDOR.Library_Objects.Library.RootPath() + "\\Gain\\Flat.pml";

            RALBEVAN.RENNEDOR.Library_Objects.LibraryEntriesRALLAREX.Gain.Deserialize(ref m_LibraryGain, filename);
            // The same template fills both entries, so each starts with the template's parameters
            // before the two DB values are applied.
            RALBEVAN.RENNEDOR.Library_Objects.LibraryEntriesRALLAREX.Gain.Deserialize(ref m_LibraryGainBridged, filename);

            m_LibraryGain.DB = DB;
            // The bridged entry sits 6 dB below the channel gain. For example, 0 dB gives -6 dB
            // bridged. Later changes through DB keep the bridged entry 6 dB below.
            m_LibraryGainBridged.DB = DB - 6.0;
        }

        public List<BaseObject> GetBaseObjectList()
        {
            return m_LibraryGain.GetBaseObjectList();
        }

        public List<BaseObject> GetBaseObjectListBriged()
        {
            return m_LibraryGainBridged.GetBaseObjectList();            
        }

        public List<BaseParameter> GetParameterList(int channelNumber)
        {
            return m_LibraryGain.GetParameterList(channelNumber);
        }

        public List<BaseParameter> GetParameterListBridged(int channelNumber)
        {
            return m_LibraryGainBridged.GetParameterList(channelNumber);
        }

        /// <summary>
        /// Updates the normal entry only; the Bridged variant updates the other entry.
        /// </summary>
        public void ReplaceParameterRamValues(int channelNumber,ref BaseParameterRAM parameterRam)
        {
            m_LibraryGain.ReplaceParameterRAM(channelNumber,ref parameterRam);
        }

        public void ReplaceParameterRamValuesBridged(int channelNumber, ref BaseParameterRAM parameterRam)
        {
            m_LibraryGainBridged.ReplaceParameterRAM(channelNumber, ref parameterRam);
        }
    }
}
