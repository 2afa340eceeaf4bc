/*
 * Reads a C header of #define lines into a table keyed by name and answers address and page
 * lookups by exact name. The parameterless and one-argument constructors both reach the
 * three-argument loader in RALLAREX mode, where each address takes its page from a later memory
 * page define. A lazily created shared instance, built from the default header under the library
 * root, backs NameToAddress.
 */
namespace RALBEVAN.RENNEDOR.Library_Objects
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.IO;

    public class SigmaStudioAddressLookup
    {

        /// <summary>
        /// Keyed by the define name exactly as written in the header; each load clears it first, so
        /// a reload replaces rather than merges.
        /// </summary>
        private Dictionary<string, AddressDefinition> _dspBlockBaseAddresses = new Dictionary<string, AddressDefinition>();

        public SigmaStudioAddressLookup()
        {
            loadAddresses();
        }

        public SigmaStudioAddressLookup(string filePath)
        {
            loadAddresses(filePath);
        }

        public SigmaStudioAddressLookup(string filePath, bool RALLAREX)
        {
            loadAddresses(filePath, RALLAREX);
        }


        /// <summary>
        /// Throws KeyNotFoundException for a name that was never loaded, including entries the
        /// loader skipped.
        /// </summary>
        public uint GetAddress(string parameterName)
        {
            return _dspBlockBaseAddresses[parameterName].Address;
        }

        public uint GetPage(string parameterName)
        {
            // Zero when loaded without RALLAREX mode or when no page define followed; unknown
            // names throw as in GetAddress.
            return _dspBlockBaseAddresses[parameterName].Page;
        }

        private void loadAddresses()
        {
            string filePath = Library.RootPath() + "\\RALLAREX_DSP_Addresses.h";
            loadAddresses(filePath);
        }

        private void loadAddresses(string filePath)
        {
            loadAddresses(filePath, true);
        }

        private void loadAddresses(string filePath, bool RALLAREX)
        {
            _dspBlockBaseAddresses.Clear();
            using (StreamReader file = new StreamReader(filePath))
            {
                string line = "";
                
                while (!file.EndOfStream)
                {
                    line = file.ReadLine();
                    if (line.IndexOf("#define") > -1 && line.IndexOf("_ADDR") > -1)
                    {
                        char[] splitter = new char[] { ' ' };
                        // Splits only on spaces: "#define FOO_ADDR 42" gives three parts, but a
                        // tab-separated line stays in fewer pieces and fails the count check.
                        string[] parts = line.Split(splitter, StringSplitOptions.RemoveEmptyEntries);

                        try
                        {
                            if (parts.Count() > 2)
                            {
                                AddressDefinition tempAddressDefinition = new AddressDefinition();
                                // Convert.ToUInt32 reads decimal text, so a hex value such as 0x10
                                // throws and the catch below drops that entry.
                                tempAddressDefinition.Address = Convert.ToUInt32(parts[2]);
                                tempAddressDefinition.Name = parts[1];
                                
                                if (RALLAREX)
                                {
                                    // In RALLAREX mode the next "_MEMORYPAGE" define found after the
                                    // address supplies its page, consuming every line in between,
                                    // including any other address lines.
                                    while (!file.EndOfStream)
                                    {
                                        line = file.ReadLine();
                                        if (line.IndexOf("#define") > -1 && line.IndexOf("_MEMORYPAGE") > -1)
                                        {
                                            string[] memoryParts = line.Split(splitter, StringSplitOptions.RemoveEmptyEntries);
                                            // A failing page parse also drops the address, after
                                            // its lines have already been consumed.
                                            tempAddressDefinition.Page = Convert.ToUInt32(memoryParts[2]);
                                            break;
                                        }
                                    }
                                }

                                // Add throws on a repeated name; that, like any parse failure, is
                                // swallowed, keeping the first entry.
                                _dspBlockBaseAddresses.Add(parts[1], tempAddressDefinition);
                            }
                        }
                        catch { }
                    }
                }
            }

        }

        private static volatile SigmaStudioAddressLookup instance;
        private static object syncRoot = new Object();

        public static SigmaStudioAddressLookup Instance
        {
            get
            {
                if (instance == null)
                {
                    lock (syncRoot)
                    {
                        // The second check inside the lock stops two threads that both saw null
                        // from each building an instance.
                        if (instance == null)
                        {
                            instance = new SigmaStudioAddressLookup();
                        }
                    }
                }

                return instance;
            }
            set
            {
                // Lets callers install a lookup built from another header, which NameToAddress
                // then uses.
                lock (syncRoot)
                {
                    instance = value;
                }
            }
        }

        public static uint NameToAddress(string parameterName)
        {
            return Instance.GetAddress(parameterName);
        }

    }
}
