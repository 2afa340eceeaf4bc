/*
 * Wraps one library Compensation entry read from a .pml file, together with two custom EQ filter
 * wrappers built on that same entry. Modification is tracked across the entry and both filters.
 * The filter settings round-trip through a comma-separated config string, written by
 * GetConfigString and read back by InitFromConfigXmlAttr. LoadCompensations builds one instance
 * per file from the standard and custom library folders, and equality and hashing go by Key alone.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using RALLAREX.SoundTools.Features.Advanced;
using RALLAREX.SoundTools.Events;
using RALBEVAN.RENNEDOR.Library_Objects.BaseObjects;
using RALBEVAN.RENNEDOR.Library_Objects.LibraryEntriesRALLAREX;
using RALBEVAN.RENNEDOR.Library_Objects;
using RALBEVAN.Framework;

namespace RALLAREX.SoundTools.Model
{
    public class ChannelCompensation : IEquatable<ChannelCompensation>
    {
        private Compensation m_LibraryCompensation;
        private Compensation m_CustomCompensation;
        private ChannelCustomEQFilter m_customEQ1;
        private ChannelCustomEQFilter m_customEQ2;

        public static ChannelCompensation CreateCompensation(string fileName)
        {
            return new ChannelCompensation(fileName);
        }

        public static ChannelCompensation CreateCompensation(string fileName, int blockNumber)
        {
            return new ChannelCompensation(fileName, blockNumber);
        }

        /// <summary>
        /// Builds on a new empty Compensation instead of reading a file; in every constructor the
        /// filter wrappers are created after the entry is assigned, since each is handed that entry
        /// by reference with filter index 1 or 2.
        /// </summary>
        private ChannelCompensation()
        {
            m_IsModified = false;

            m_LibraryCompensation = new Compensation();
            m_customEQ1 = new ChannelCustomEQFilter(ref m_LibraryCompensation, 1);
            m_customEQ2 = new ChannelCustomEQFilter(ref m_LibraryCompensation, 2);
        }

        public ChannelCompensation(string fileName, int blockNumber)
        {
            m_IsModified = false;

            // Reads the entry for the given block number; the one-argument constructor uses the
            // Deserialize overload without a block.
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

        /// <summary>
        /// Returns the library entry's biquad directly, not the custom filter wrapper.
        /// </summary>
        public EqualizerBiquad EQ1
        {
            get { return m_LibraryCompensation.EQ1; }
        }

        public EqualizerBiquad EQ2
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
        /// ShortKey: Boost, Frequency, Q, filter type as an integer and bypass, first for filter 1
        /// and then for filter 2. For example, splitting a config string on commas puts ShortKey at
        /// index 0, so offset 1 reads the filter values, and index 11 holds the empty piece after
        /// the trailing comma. A short array or unparsable text throws partway through, leaving the
        /// fields already set changed.
        /// </summary>
        public void InitFromConfigXmlAttr(string[] attrs, int offset)
        {
            CustomEQ1.Boost = Single.Parse(attrs[offset + 0], CultureInfo.InvariantCulture);
            CustomEQ1.Frequency = Single.Parse(attrs[offset + 1], CultureInfo.InvariantCulture);
            CustomEQ1.Q = Single.Parse(attrs[offset + 2], CultureInfo.InvariantCulture);
            // Parsed with the current culture; the integer matches the (int) cast that
            // GetConfigString writes.
            CustomEQ1.FilterType = (RALLAREX.SoundTools.Features.Advanced.FilterViewModel.FilterType)Int32.Parse(attrs[offset + 3]);
            CustomEQ1.ByPass = Boolean.Parse(attrs[offset + 4]);

            CustomEQ2.Boost = Single.Parse(attrs[offset + 5], CultureInfo.InvariantCulture);
            CustomEQ2.Frequency = Single.Parse(attrs[offset + 6], CultureInfo.InvariantCulture);
            CustomEQ2.Q = Single.Parse(attrs[offset + 7], CultureInfo.InvariantCulture);
            CustomEQ2.FilterType = (RALLAREX.SoundTools.Features.Advanced.FilterViewModel.FilterType)Int32.Parse(attrs[offset + 8]);
            CustomEQ2.ByPass = Boolean.Parse(attrs[offset + 9]);
        }

        /// <summary>
        /// Writes ShortKey and then ten filter values, each followed by a comma, so the text ends
        /// with a trailing comma. Numbers are formatted with the invariant culture, and Single.Parse
        /// reads them back the same way. Booleans are written as "True" or "False", which
        /// Boolean.Parse accepts.
        /// </summary>
        public string GetConfigString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(ShortKey + ",");
            sb.Append(CustomEQ1.Boost.ToString(CultureInfo.InvariantCulture) + ",");
            sb.Append(CustomEQ1.Frequency.ToString(CultureInfo.InvariantCulture) + ",");
            sb.Append(CustomEQ1.Q.ToString(CultureInfo.InvariantCulture) + ",");
            sb.Append((int)CustomEQ1.FilterType + ",");
            sb.Append(CustomEQ1.ByPass + ",");
            sb.Append(CustomEQ2.Boost.ToString(CultureInfo.InvariantCulture) + ",");
            sb.Append(CustomEQ2.Frequency.ToString(CultureInfo.InvariantCulture) + ",");
            sb.Append(CustomEQ2.Q.ToString(CultureInfo.InvariantCulture) + ",");
            sb.Append((int)CustomEQ2.FilterType + ",");
            sb.Append(CustomEQ2.ByPass + ",");
            return sb.ToString();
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
                // Marks the entry modified on any change, and also whenever the current name is
                // null, even when setting null again; reassigning an equal non-null name changes
                // nothing.
                if ((m_LibraryCompensation.Name == null) || (m_LibraryCompensation.Name != value))
                {
                    m_LibraryCompensation.Name = value;
                    IsModified = true;
                }
            }
        }

        public string ShortName
        {
            // Always exactly ten characters: shorter names are padded with spaces and longer ones
            // are cut, so "Sub" gives "Sub" plus seven spaces and "SubwooferLeft" gives
            // "SubwooferL"; a null ShortName throws.
            get { return m_LibraryCompensation.ShortName.PadRight(10).Substring(0, 10); }
        }

		private bool m_IsModified;

        /// <summary>
        /// Reads true if the entry flag or either filter's flag is set; writing pushes the same
        /// value to both filters, so writing false clears all three.
        /// </summary>
        public bool IsModified
        {
            get
            {
                return m_IsModified || m_customEQ1.IsModified || m_customEQ2.IsModified;
            }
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
        /// Passes the caller's reference straight through, so any reassignment by the library entry
        /// reaches the caller.
        /// </summary>
        public void ReplaceParameterRamValues(int channelNumber, ref BaseParameterRAM parameterRam)
        {
            m_LibraryCompensation.ReplaceParameterRAM(channelNumber, ref parameterRam);
        }

        /// <summary>
        /// Loads every *.pml file in the library root's Compensation folder, throwing if that
        /// folder is missing, and then the files in the custom root's Compensation folder if it
        /// exists, each for the given block. Entries with the same Key are all kept, because the
        /// collection does no matching.
        /// </summary>
        internal static ObservableCollection<ChannelCompensation> LoadCompensations(int blockNumber)
        {
            ObservableCollection<ChannelCompensation> compensations = new ObservableCollection<ChannelCompensation>();

            DirectoryInfo di = new DirectoryInfo(RALBEVAN.RENNEDOR.Library_Objects.Library.RootPath() + "\\Compensation");
            FileInfo[] files = di.GetFiles("*.pml");
            ChannelCompensation compensation;
            foreach (FileInfo fi in files)
            {
                compensation = ChannelCompensation.CreateCompensation(fi.FullName, blockNumber);
                compensations.Add(compensation);
            }

            di = new DirectoryInfo(RALBEVAN.RENNEDOR.Library_Objects.Library.RootPathCustom() + "\\Compensation");
            if (di.Exists)
            {
                files = di.GetFiles("*.pml");
                foreach (FileInfo fi in files)
                {
                    compensation = ChannelCompensation.CreateCompensation(fi.FullName, blockNumber);
                    compensations.Add(compensation);
                }
            }

            return compensations;
        }

		/// <summary>
		/// Same as loading with block number 0.
		/// </summary>
		internal static ObservableCollection<ChannelCompensation> LoadCompensations()
		{
			return LoadCompensations(0);
		}

        #region IEquatable<Compensation> Members

        /// <summary>
        /// Two instances are equal when their Key strings match exactly (ordinal, case-sensitive),
        /// even when they were loaded from different files.
        /// </summary>
        public virtual bool Equals(ChannelCompensation obj)
        {
            if (Object.ReferenceEquals(null, obj)) return false;
            if (Object.ReferenceEquals(this, obj)) return true;

            return (obj.Key == this.Key );
        }

        public override bool Equals(object obj)
        {
            ChannelCompensation lCompensation = obj as ChannelCompensation;
            if (lCompensation != null)
            {
                return Equals(lCompensation);
            }
            return false;
        }

        public override int GetHashCode()
        {
            // Consistent with Equals, since both use Key alone; a null Key throws here.
            return this.Key.GetHashCode();
        }

        #endregion
    }
}
