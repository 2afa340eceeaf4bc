/*
 * Loads compensation presets from .pml library files and exposes each one's EQ settings, names and
 * parameter lists, along with two custom EQ filters built over the same loaded compensation.
 * LoadCompensations scans the stock directory and then the custom directory, and each file goes
 * through a constructor that deserializes it and then wraps it in the two filters. The custom EQ
 * values round-trip as text: GetConfigString writes ShortKey followed by ten values, and
 * InitFromConfigXmlAttr reads those ten back from a split array. Modification state is combined
 * across the wrapper and both filters, and equality and hashing use only Key.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using RALBEVAN.RENNEDOR.Library_Objects;
using RALBEVAN.RENNEDOR.Library_Objects.BaseObjects;
using RALBEVAN.RENNEDOR.Library_Objects.LibraryEntries;

namespace PRO.SoundTools.Model
{
    /// <summary>
    /// Two instances loaded from different files but carrying the same Key compare equal, so
    /// collections and lookups treat them as one entry.
    /// </summary>
    public class ChannelCompensation : IEquatable<ChannelCompensation>
    {
        #region member variables

        Compensation m_LibraryCompensation;
        Compensation m_CustomCompensation;
        ChannelCustomEQFilter m_customEQ1;
        ChannelCustomEQFilter m_customEQ2;
        /// <summary>
        /// Holds only this object's own change flag, which Name sets; IsModified also folds in the
        /// flags of both filters.
        /// </summary>
        bool m_IsModified;

        #endregion

        #region ctors

        public static ChannelCompensation CreateCompensation(string fileName)
        {
            return new ChannelCompensation(fileName);
        }


        public static ChannelCompensation CreateCompensation(string fileName, int blockNumber)
        {
            return new ChannelCompensation(fileName, blockNumber);
        }

        /// <summary>
        /// The compensation is assigned before the filters are built because each filter receives
        /// the field by ref, with index 1 or 2 choosing which of the two EQ slots it edits.
        /// </summary>
        ChannelCompensation()
        {
            m_IsModified = false;
            m_LibraryCompensation = new Compensation();
            m_customEQ1 = new ChannelCustomEQFilter(ref m_LibraryCompensation, 1);
            m_customEQ2 = new ChannelCustomEQFilter(ref m_LibraryCompensation, 2);
        }
        public ChannelCompensation(string fileName, int blockNumber)
        {
            m_IsModified = false;

            // blockNumber is handed to Compensation.Deserialize unchanged, and the filters are
            // created only after it returns so they wrap the loaded object.
            m_LibraryCompensation = Compensation.Deserialize(fileName, blockNumber);
            m_customEQ1 = new ChannelCustomEQFilter(ref m_LibraryCompensation, 1);
            m_customEQ2 = new ChannelCustomEQFilter(ref m_LibraryCompensation, 2);
        }

        public ChannelCompensation(string fileName)
        {
            m_IsModified = false;

            m_LibraryCompensation = Compensation.Deserialize(fileName);
            m_customEQ1 = new ChannelCustomEQFilter(ref m_LibraryCompensation, 1);
            m_customEQ2 = new ChannelCustomEQFilter(ref m_LibraryCompensation, 2);
        }

        #endregion

        #region Properties

        public Eq EQ1
        {
            get { return m_LibraryCompensation.EQ1; }
        }

        public Eq EQ2
        {
            get { return m_LibraryCompensation.EQ2; }
        }
        public ChannelCustomEQFilter CustomEQ1
        {
            get { return m_customEQ1; }
        }

        public ChannelCustomEQFilter CustomEQ2
        {
            get { return m_customEQ2; }
        }

        /// <summary>
        /// Reads ten values starting at offset, in the order GetConfigString writes them after
        /// ShortKey. Fewer than offset + 10 elements, or text that does not parse, throws. Numbers
        /// are parsed with the invariant culture, as they are formatted, so writing and reading
        /// use the same culture.
        /// </summary>
        public void InitFromConfigXmlAttr(string[] attrs, int offset)
        {
            CustomEQ1.Boost = float.Parse(attrs[offset], CultureInfo.InvariantCulture);
            CustomEQ1.Frequency = float.Parse(attrs[offset + 1], CultureInfo.InvariantCulture);
            CustomEQ1.Q = float.Parse(attrs[offset + 2], CultureInfo.InvariantCulture);
            // FilterType and ByPass are parsed without a culture, which matches how
            // GetConfigString writes them: a plain int cast, and "True" or "False" from
            // bool.ToString.
            CustomEQ1.FilterType = (PRO.SoundTools.Features.Advanced.FilterViewModel.FilterType)int.Parse(attrs[offset + 3]);
            CustomEQ1.ByPass = bool.Parse(attrs[offset + 4]);

            CustomEQ2.Boost = float.Parse(attrs[offset + 5], CultureInfo.InvariantCulture);
            CustomEQ2.Frequency = float.Parse(attrs[offset + 6], CultureInfo.InvariantCulture);
            CustomEQ2.Q = float.Parse(attrs[offset + 7], CultureInfo.InvariantCulture);
            CustomEQ2.FilterType = (PRO.SoundTools.Features.Advanced.FilterViewModel.FilterType)int.Parse(attrs[offset + 8]);
            CustomEQ2.ByPass = bool.Parse(attrs[offset + 9]);
        }

        public string GetConfigString()
        {
            var builder = new StringBuilder();
            // ShortKey comes first, so a reader splitting on commas passes offset 1. Every field
            // is followed by a comma, giving 11 commas, so Split(',') yields 12 elements and the
            // last one is empty.
            builder.Append(ShortKey + ",");
            builder.Append(CustomEQ1.Boost.ToString(CultureInfo.InvariantCulture) + ",");
            builder.Append(CustomEQ1.Frequency.ToString(CultureInfo.InvariantCulture) + ",");
            builder.Append(CustomEQ1.Q.ToString(CultureInfo.InvariantCulture) + ",");
            builder.Append((int)CustomEQ1.FilterType + ",");
            builder.Append(CustomEQ1.ByPass + ",");

            builder.Append(CustomEQ2.Boost.ToString(CultureInfo.InvariantCulture) + ",");
            builder.Append(CustomEQ2.Frequency.ToString(CultureInfo.InvariantCulture) + ",");
            builder.Append(CustomEQ2.Q.ToString(CultureInfo.InvariantCulture) + ",");
            builder.Append((int)CustomEQ2.FilterType + ",");
            builder.Append(CustomEQ2.ByPass + ",");

            return builder.ToString();
        }

        public string ShortKey
        {
            get { return m_LibraryCompensation.ShortKey; }
        }

        public string Key
        {
            get { return m_LibraryCompensation.Key; }
        }

        public string Description
        {
            get { return m_LibraryCompensation.Description; }
        }

        public string Name
        {
            get { return m_LibraryCompensation.Name; }
            set
            {
                // The value is written only when it differs, so reassigning the same name leaves
                // IsModified alone. When the current name is null, however, any assignment, even
                // null, marks the object modified.
                if (m_LibraryCompensation.Name == null ||
                    m_LibraryCompensation.Name != value)
                {
                    m_LibraryCompensation.Name = value;
                    IsModified = true;
                }
            }
        }

        public string ShortName
        {
            // The result is always exactly ten characters: "Flat" becomes "Flat" plus six spaces,
            // and "LongCompensation" becomes "LongCompen". A null ShortName throws here.
            get { return m_LibraryCompensation.ShortName.PadRight(10).Substring(0, 10); }
        }

        public bool IsModified
        {
            // The getter is true if any of the three flags is set. The setter pushes the same
            // value to both filters, so assigning false clears every pending change at once.
            get { return m_IsModified || m_customEQ1.IsModified || m_customEQ2.IsModified; }
            set
            {
                m_IsModified = value;
                m_customEQ1.IsModified = m_IsModified;
                m_customEQ2.IsModified = m_IsModified;
            }
        }

        public List<BaseObject> GetBaseObjectList()
        {
            return m_LibraryCompensation.GetBaseObjectList();
        }

        public List<BaseParameter> GetParameterList(int channelNumber)
        {
            return m_LibraryCompensation.GetParameterList(channelNumber);
        }

        /// <summary>
        /// parameterRam is forwarded by ref, so the compensation may replace the caller's
        /// reference.
        /// </summary>
        public void ReplaceParameterRamValues(int channelNumber, ref BaseParameterRAM parameterRam)
        {
            m_LibraryCompensation.ReplaceParameterRAM(channelNumber, ref parameterRam);
        }
        #endregion

        #region internal methods

        internal static ObservableCollection<ChannelCompensation> LoadCompensations(int blockNumber)
        {
            ObservableCollection<ChannelCompensation> retvalue = new ObservableCollection<ChannelCompensation>();
            DirectoryInfo directory;
            // The stock directory is read without an existence check, so a missing folder throws
            // from GetFiles. The custom directory is optional and is tested with Exists first.
            directory = new DirectoryInfo(Library.RootPath() + "\\Compensation");
            FileInfo[] fileslist = directory.GetFiles("*.pml");
            ChannelCompensation channelCompensation;
            foreach (FileInfo file in fileslist)
            {
                // Stock files are added before custom ones. A custom file with the same Key as a
                // stock one is still added, and the two then compare equal.
                channelCompensation = CreateCompensation(file.FullName, blockNumber);
                retvalue.Add(channelCompensation);
            }

            directory = new DirectoryInfo(Library.RootPathCustom() + "\\Compensation");
            if (directory.Exists)
            {
                fileslist = directory.GetFiles("*.pml");
                foreach (FileInfo file in fileslist)
                {
                    channelCompensation = CreateCompensation(file.FullName, blockNumber);
                    retvalue.Add(channelCompensation);
                }
            }
            return retvalue;
        }

        internal static ObservableCollection<ChannelCompensation> LoadCompensations()
        {
            // Uses block 0 for callers that do not pick a block.
            return LoadCompensations(0);
        }

        #endregion

        #region interface impl

        public virtual bool Equals(ChannelCompensation obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            // Compares Key only, so name edits or custom EQ changes do not affect equality.
            return obj.Key == this.Key;
        }

        public override bool Equals(object obj)
        {
            var tmp = obj as ChannelCompensation;
            return tmp != null && Equals(tmp);
        }

        public override int GetHashCode()
        {
            // Hashing Key keeps this consistent with Equals. A null Key throws here, while Equals
            // would still treat two null keys as equal.
            return Key.GetHashCode();
        }

        #endregion
    }
}
