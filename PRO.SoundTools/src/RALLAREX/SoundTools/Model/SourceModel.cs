/*
 * Loads input-source selections from library files and wraps each in a model exposing its names,
 * parameters and an edit flag. LoadSources reads every .pml file in the library's InputSelection
 * folder, deserializes each through the constructor, and keeps those allowed for the given
 * amplifier type. Parameter and base-object calls forward to the deserialized selection, and
 * renaming through Name raises IsModified.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using RALBEVAN.RENNEDOR.Library_Objects;
using RALBEVAN.RENNEDOR.Library_Objects.BaseObjects;
using RALBEVAN.RENNEDOR.Library_Objects.LibraryEntriesRALLAREX;
using BaseObject = RALBEVAN.RENNEDOR.Library_Objects.BaseObjects.BaseObject;
using BaseParameter = RALBEVAN.RENNEDOR.Library_Objects.BaseObjects.BaseParameter;
using BaseParameterRAM = RALBEVAN.RENNEDOR.Library_Objects.BaseObjects.BaseParameterRAM;
using InputSelection = RALBEVAN.RENNEDOR.Library_Objects.LibraryEntriesRALLAREX.InputSelection;
using PowerModule = RALBEVAN.RENNEDOR.Library_Objects.LibraryEntriesRALLAREX.PowerModule;

namespace RALLAREX.SoundTools.Model
{
    public class SourceModel
    {
        private bool m_IsModified;
        private InputSelection m_LibrarySourceSelection;

        public static SourceModel CreateSourceModel(string fileName)
        {
            return new SourceModel(fileName);
        }

        /// <summary>
        /// The flag is cleared after loading so a freshly read selection starts unmodified.
        /// </summary>
        public SourceModel(string fileName)
        {
            m_LibrarySourceSelection = InputSelection.Deserialize(fileName);
            m_IsModified = false;
        }

        public string Name
        {
            get { return m_LibrarySourceSelection.Name; }
            set
            {
                // Renaming to the current non-null name changes nothing; a null current name
                // always takes the new value and marks the model modified, even when that value is
                // also null.
                if (m_LibrarySourceSelection.Name == null || m_LibrarySourceSelection.Name != value)
                {
                    m_LibrarySourceSelection.Name = value;
                    IsModified = true;
                }
            }
        }

        public string ShortName
        {
            get { return m_LibrarySourceSelection.ShortName; }
        }

        public string ShortKey
        {
            get { return m_LibrarySourceSelection.ShortKey; }
        }

        public bool IsModified
        {
            get { return m_IsModified; }
            set { m_IsModified = value; }
        }

        public override string ToString()
        {
            return m_LibrarySourceSelection.Name;
        }

        public List<BaseObject> GetBaseObjectList()
        {
            return m_LibrarySourceSelection.GetBaseObjectList();
        }

        public List<BaseParameter> GetParameterList(int channelNumber)
        {
            return m_LibrarySourceSelection.GetParameterList(channelNumber);
        }

        public void ReplaceParameterRamValues(int channelNumber, ref BaseParameterRAM parameterRam)
        {
            m_LibrarySourceSelection.ReplaceParameterRAM(channelNumber, ref parameterRam);
        }

        public bool UsedIn8ChannelAmpOnly
        {
            get
            {
                // IDs above 5 count as 8-channel only: ID 6 returns true, ID 5 returns false.
                if (m_LibrarySourceSelection.ID > 5)
                {
                    return true;
                }

                return false;
            }
        }

        internal static ObservableCollection<SourceModel> LoadSources(bool Is8ChannelAmp)
        {
            var ListSourceCollection = new ObservableCollection<SourceModel>();


            var folder = new DirectoryInfo(Library.RootPath() + "\\InputSelection");

            // Only files directly in the folder match; subfolders are not searched.
            var files = folder.GetFiles("*.pml");

            foreach (var file in files)
            {
                var sourcemodel = CreateSourceModel(file.FullName);

                // && binds tighter than ||, so a source is kept when it is not 8-channel only, or
                // when the amplifier is 8-channel; for example a source with ID 6 is dropped for a
                // non-8-channel amp and kept for an 8-channel one, while ID 3 is kept for both.
                if (true == sourcemodel.UsedIn8ChannelAmpOnly && true == Is8ChannelAmp || false == sourcemodel.UsedIn8ChannelAmpOnly)
                {
                    ListSourceCollection.Add(sourcemodel);
                }
            }


            return ListSourceCollection;
        }

    }
}
