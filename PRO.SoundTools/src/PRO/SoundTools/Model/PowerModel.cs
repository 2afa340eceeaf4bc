/*
 * Loads a library power module description from a .pml file in the library root's PowerModule
 * folder. Name, ShortName and the Get/Replace methods all forward to that loaded module. Assigning
 * a new Level or switching IsBriged reloads the module and sets IsModified. The file chosen
 * depends on AmpVersion, FilePreFix and Trasformer as they stand at that moment, so those need to
 * be set before the level changes. Level reads -2 while the model is in bridged mode.
 */
using System;
using System.Collections.Generic;
using RALBEVAN.RENNEDOR.Library_Objects;
using RALBEVAN.RENNEDOR.Library_Objects.BaseObjects;

namespace PRO.SoundTools.Model
{
    public class PowerModel
    {
        private bool _IsTrasformer;
        private string _filePreFix = "";
        /// <summary>
        /// -1 means no level has been applied yet. -2 is the value the bridged mode writes.
        /// </summary>
        private int m_Level = -1;
        public static PowerModel CreatePowerModel(int Level)
        {
            PowerModel powerModel = new PowerModel(Level);
            return powerModel;
        }

        /// <summary>
        /// Because m_Level starts at -1, any other level loads a module right away. At that point
        /// the prefix is still empty, so the result is None.pml. A level of -1 loads nothing.
        /// IsModified is then cleared so a new model starts unmodified.
        /// </summary>
        public PowerModel(int Level)
        {
            this.Level = Level;
            m_IsModified = false;
        }

        private int _ampVersion;

        #region Accesors

        public int AmpVersion
        {
            get => _ampVersion;
            set => _ampVersion = value;
        }

        public string FilePreFix
        {
            get => _filePreFix;
            set => _filePreFix = value;
        }

        public bool Trasformer
        {
            get => _IsTrasformer;
            set => _IsTrasformer = value;
        }

        private bool m_IsBriged = false;

        public bool IsBriged
        {
            get => m_IsBriged;
            set
            {
                // The first assignment always reloads, even with an unchanged value, because it
                // moves Level to -2. After that, only a real change of bridge state reloads.
                if (m_Level != -2 || m_IsBriged != value)
                {
                    m_Level = -2;
                    m_IsBriged = value;
                    LoadLibraryPowerModule(m_IsBriged);
                    IsModified = true;
                }
            }
        }

        public int Level
        {
            get => m_Level;
            set
            {

                // Re-assigning the current level does nothing. A later change to FilePreFix,
                // Trasformer or AmpVersion therefore has no effect until the level changes.
                if (m_Level != value)
                {
                    m_Level = value;
                    LoadLibraryPowerModule(m_Level);
                    IsModified = true;
                }
            }
        }

        public string Name => m_LibraryPowerModule.Name;

        public string ShortName => m_LibraryPowerModule.ShortName;

        private LibraryEntries.PowerModule m_LibraryPowerModule = null;

        #endregion
          
        #region LibraryLoading
         
        private void LoadLibraryPowerModule(bool Bridged)
        {
            // The field is cleared first, so if Deserialize throws, the previous module is not
            // left in place.
            m_LibraryPowerModule = null;
            string ModuleFile = "";
            if (Bridged == false)
            {
                // With AmpVersion 2, this reads "DMAUnBridged v2.pml" from the root's PowerModule
                // folder.
                ModuleFile = RALBEVAN.RENNEDOR.Library_Objects.Library.RootPath() + "\\PowerModule" + "\\DMAUnBridged v" + AmpVersion.ToString() + ".pml";
            }
            else  //  bridged mode
            {
                ModuleFile = RALBEVAN.RENNEDOR.Library_Objects.Library.RootPath() + "\\PowerModule" + "\\DMABridged v" + AmpVersion.ToString() + ".pml";
            }

            m_LibraryPowerModule = LibraryEntries.PowerModule.Deserialize(ModuleFile);
        }
          
        private void LoadLibraryPowerModule(int Level)
        {
            m_LibraryPowerModule = null;
            string ModuleFile = "";
            // An empty prefix, or "none" in any case, selects None.pml and ignores version and
            // transformer. Otherwise, a prefix P with AmpVersion 2 gives "P-T v2.pml" for a
            // transformer model and "P v2.pml" without one.
            if (FilePreFix.Length == 0 || FilePreFix.ToUpper() == "NONE")
                ModuleFile = RALBEVAN.RENNEDOR.Library_Objects.Library.RootPath() + "\\PowerModule" + "\\None" + ".pml";
            else if (_IsTrasformer)
                ModuleFile = RALBEVAN.RENNEDOR.Library_Objects.Library.RootPath() + "\\PowerModule" + "\\" + this.FilePreFix + "-T v" + AmpVersion.ToString() + ".pml";
            else
                ModuleFile = RALBEVAN.RENNEDOR.Library_Objects.Library.RootPath() + "\\PowerModule" + "\\" + this.FilePreFix + " v" + AmpVersion.ToString() + ".pml";

            m_LibraryPowerModule = LibraryEntries.PowerModule.Deserialize(ModuleFile);
        }
          
        #endregion

        #region Get Object Functions

        /// <summary>
        /// This function is used to get the default list of BaseObjects in this PowerModule
        /// </summary>
        public List<BaseObject> GetBaseObjectList()
        {
            return m_LibraryPowerModule.GetBaseObjectList();
        }

        /// <summary>
        /// This function is used to get the default list of these parameters for this specific channel number in this power module
        /// </summary>
        /// <param name="channelNumber"></param>
        public List<BaseParameter> GetParameterList(int channelNumber)
        {
            return m_LibraryPowerModule.GetParameterList(channelNumber);
        }

        /// <summary>
        /// This function is used to replace this parameter RAM value for a specific channelnumber in this power module
        /// </summary>
        /// <param name="channelNumber"></param>
        /// <param name="parameterRam"></param>
        public void ReplaceParameterRamValues(int channelNumber, ref BaseParameterRAM parameterRam)
        {
            // parameterRam is passed by reference, so the module can replace the caller's object
            // as well as its values.
            m_LibraryPowerModule.ReplaceParameterRAM(channelNumber, ref parameterRam);
        }
        #endregion

        #region Module Changed or not
          
        //IsModify property
        private bool m_IsModified = false;
        /// <summary>
        /// Only level and bridge reloads set this to true. This class clears it only in the
        /// constructor.
        /// </summary>
        public bool IsModified
        {
            get => m_IsModified;
            set => m_IsModified = value;
        }         
        #endregion  
      
        /// <summary>
        /// Gives the level number, which is "-2" in bridged mode.
        /// </summary>
        public override string ToString()
        {
            return $"{m_Level}";
        }
    } 
}
