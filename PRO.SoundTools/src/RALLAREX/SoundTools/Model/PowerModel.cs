/*
 * Wraps a library power module in a model that tracks whether the selected module or the bridging
 * flag has changed. The constructor sets the module through Level and then clears the modified
 * flag, so a new model starts unmodified and only later changes to Level or IsBriged raise it. The
 * parameter and base-object methods forward straight to the held module, so they act on whatever
 * module Level last accepted.
 */
using System.Collections.Generic;
using System.Windows.Interop;
using RALBEVAN.RENNEDOR.Library_Objects;
using RALBEVAN.RENNEDOR.Library_Objects.BaseObjects;
using RALBEVAN.RENNEDOR.Library_Objects.LibraryEntriesRALLAREX;
using BaseParameter = RALBEVAN.RENNEDOR.Library_Objects.BaseObjects.BaseParameter;
using BaseObject = RALBEVAN.RENNEDOR.Library_Objects.BaseObjects.BaseObject;
using BaseParameterRAM = RALBEVAN.RENNEDOR.Library_Objects.BaseObjects.BaseParameterRAM;
using PowerModule = RALBEVAN.RENNEDOR.Library_Objects.LibraryEntriesRALLAREX.PowerModule;

namespace RALLAREX.SoundTools.Model
{
    public class PowerModel
    {
        private bool _IsTrasformer;

        private string _filePreFix = "";

        private int _ampVersion;

        public int AmpVersion
        {
            get { return this._ampVersion; }
            set { this._ampVersion = value; }
        }

        public string FilePreFix
        {
            get { return this._filePreFix; }
            set { this._filePreFix = value; }
        }

        public bool Trasformer
        {
            get { return this._IsTrasformer; }
            set { this._IsTrasformer = value; }
        }

        private bool m_IsBriged;

        #region public properties

        /// <summary>
        /// Setting the same value again leaves IsModified as it is; only a real change raises it.
        /// </summary>
        public bool IsBriged
        {
            get { return m_IsBriged; }
            set
            {
                if (m_IsBriged != value)
                {
                    m_IsBriged = value;
                    IsModified = true;
                }
            }
        }

        #endregion

        private PowerModule m_LibraryPowerModule;
        private int m_Level = -1;


        public static PowerModel CreatePowerModel(PowerModule pm)
        {
            return new PowerModel(pm);            
        }

        #region constructor

        /// <summary>
        /// Level's setter marks the model modified, so the flag must be reset after it; swapping
        /// these two lines would make every new model start modified.
        /// </summary>
        public PowerModel(PowerModule pm)
        {
            Level = pm;
            m_IsModified = false;
        }


        #endregion



        public PowerModule Level
        {
            get { return m_LibraryPowerModule; }
            // Modules are compared by ShortName, so assigning a different instance with the same
            // ShortName keeps the old instance and does not mark the model modified; once a module
            // is held, value must not be null, because its ShortName is read.
            set
            {
                if (m_LibraryPowerModule == null || m_LibraryPowerModule.ShortName != value.ShortName)
                {
                    m_LibraryPowerModule = value;
                    IsModified = true;
                }
            }
        }

        #region Read Only Properties
        /// <summary>
        /// Name and ShortName read through the held module, so they throw if the model was built
        /// with a null module.
        /// </summary>
        public string Name
        {
            get { return m_LibraryPowerModule.Name; }
        }

        public string ShortName
        {
            get { return m_LibraryPowerModule.ShortName; }
        }

        #endregion Read Only Properties
        #region BaseObject and parameter wrappers
        public List<BaseObject> GetBaseObjectList()
        {
            return m_LibraryPowerModule.GetBaseObjectList();
        }

        public List<BaseParameter> GetParameterList(int channelNumber)
        {
            return m_LibraryPowerModule.GetParameterList(channelNumber);
        }

        public void ReplaceParameterRamValues(int channelNumber, ref BaseParameterRAM parameterRam)
        {
            m_LibraryPowerModule.ReplaceParameterRAM(channelNumber, ref parameterRam);
        }
        #endregion BaseObject and parameter wrappers

        #region Modified Tracking
        private bool m_IsModified;
        public bool IsModified
        {
            get { return m_IsModified; }
            set { m_IsModified = value; }
        } 
        #endregion Modified Tracking

        public override string ToString()
        {
            return string.Format("{0}", m_Level);
        }
    }
}
