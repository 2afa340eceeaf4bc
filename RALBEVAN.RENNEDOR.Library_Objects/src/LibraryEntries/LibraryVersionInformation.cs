/*
 * Describes a published library release (version, publish date, zip file name and two password
 * strings) and moves it to and from XML with XmlSerializer, written to a file or read from a file
 * or a URL. The version is held as a System.Version but travels through the string property
 * Version, so the XML carries text such as "1.2.3" and the setter re-parses it on load. CompareTo
 * orders releases by that parsed version rather than by text.
 */
using System;
using System.Text;
using System.IO;
using System.Xml.Serialization;
using System.Net;

namespace RALBEVAN.RENNEDOR.Library_Objects.LibraryEntries
{
    [XmlRootAttribute("LibraryVersionInformation", Namespace="RALBEVAN.RENNEDOR_Library_Creator.LibraryEntries.LibraryVersionInformation",
    IsNullable=false)]
    public class LibraryVersionInformation
    {
        [XmlIgnore]
        private System.Version _version = new System.Version("1.0");

        /// <summary>
        /// Set to construction time; deserializing XML that holds a DatePublished element replaces
        /// it with the stored value.
        /// </summary>
        public DateTime DatePublished = DateTime.Now;

        public string ZipFileName;

        public string EncryptedProPassword;

        public string TempEncryptedProPassword;

        public static bool Serialize(LibraryVersionInformation libraryVersionInformation, string fileName)
        {
            // Creates the target folder first when the path names one; a bare file name is written
            // relative to the current directory. The method returns true on every call that
            // completes, and any IO or serialization error surfaces as an exception instead.
            if (!string.IsNullOrEmpty(Path.GetDirectoryName(fileName)) && !Directory.Exists(Path.GetDirectoryName(fileName))) Directory.CreateDirectory(Path.GetDirectoryName(fileName));
            
            XmlSerializer serializer = new XmlSerializer(typeof(LibraryVersionInformation));
            TextWriter textWriter = new StreamWriter(fileName);
            serializer.Serialize(textWriter, libraryVersionInformation);
            textWriter.Close();

            return true;
        }

        public static bool Deserialize(ref LibraryVersionInformation libraryVersionInformation, string fileName)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(LibraryVersionInformation));
            TextReader textReader = new StreamReader(fileName);
            libraryVersionInformation = (LibraryVersionInformation)serializer.Deserialize(textReader);
            textReader.Close();

            return true;
        }

        public static bool DeserializeFromUrl(ref LibraryVersionInformation libraryVersionInformation, string url)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(LibraryVersionInformation));
            // The whole response body is parsed as XML, and the result replaces the caller's
            // reference through the ref parameter.
            TextReader textReader = new StreamReader(WebRequest.Create(url).GetResponse().GetResponseStream());
            libraryVersionInformation = (LibraryVersionInformation)serializer.Deserialize(textReader);
            textReader.Close();
            return true;
        }

        public override string ToString()
        {
            StringBuilder description = new StringBuilder("Version: ");
            description.Append(this.Version);
            description.Append("     Publish Date: ");
            description.Append(this.DatePublished);
            description.Append("     Zip File Name: ");
            description.Append(ZipFileName);
            return description.ToString();
        }

        public string Version
        {
            get
            {
                return _version.ToString();
            }
            set
            {
                // System.Version needs at least major.minor, so a value such as "1", an empty
                // string or null throws instead of being stored.
                _version = new System.Version(value);
            }
        }

        public int CompareTo(LibraryVersionInformation li)
        {
            // Compares part by part as numbers, so "1.10" ranks above "1.9", which a plain string
            // comparison would reverse.
            return this._version.CompareTo(new System.Version(li.Version));
        }
    }
}
