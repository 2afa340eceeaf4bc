/*
 * Reads and writes an amplifier configuration that is kept as XML attributes on a single root
 * element. The static checks (IsNewUnit, IsWizard, IsSoundTools) each parse a given string into a
 * new document and read one or two root flags. ConfigureSystemLayoutFromConfiguration loads text
 * into the shared XmlConfiguration document and copies its root attributes into a
 * SystemChannelLayout. updateConfiguration does the reverse: it reloads the built-in default into
 * that same document, overwrites root attributes from a layout and serialises the result.
 * Attribute reads fall back to a default string and then to the type's default value, and the two
 * instance methods report failures through the StatusMessage event instead of throwing.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.XPath;
using System.Text;
using RALBEVAN.Events;

namespace RALLAREX.SoundTools.Model
{
    public sealed class RallarexConfiguration
    {
        /// <summary>
        /// Written to the root as configXmlVersion and parsed into a Version by
        /// updateConfiguration, so it must stay a parsable version string; a value such as "2.x"
        /// makes that method report a failure and return false.
        /// </summary>
        public string CurrentConfigXmlVersion = "2.3";
        public RallarexConfiguration()
        {
            XmlConfiguration = new XmlDocument();
        }

        /// <summary>
        /// One document is shared by ConfigureSystemLayoutFromConfiguration and
        /// updateConfiguration, and each call replaces its whole contents. A layout read earlier is
        /// therefore not what updateConfiguration writes back; that method starts again from the
        /// default text.
        /// </summary>
        public XmlDocument XmlConfiguration
            {
            get;
            internal set;
            }

        #region Events
        /// <summary>
        /// The add and remove accessors combine the handler into the private delegate field, and
        /// removing removes it from that field. NotifyStatusMessage invokes the field only when at
        /// least one handler is attached.
        /// </summary>
        public event StatusMessageEventHandler StatusMessage
            {
            add 
                {
                mStatusMessage = mStatusMessage + value; 
                }
            remove 
                {
                mStatusMessage = mStatusMessage - value;
                }
            }

        event StatusMessageEventHandler mStatusMessage;

        private void NotifyStatusMessage(string message)
            {
            if (mStatusMessage != null)
                mStatusMessage(this, new StatusMessageEventArg(message));
            }

        private void RaiseEvent(StatusMessageEventHandler handler, StatusMessageEventArg ea)
            {
            }
        #endregion
        /// <summary>
        /// This returns the same static default text as GetTestConfiguration, so changing
        /// defaultConfigurationXml8ChannelRallarex changes both results.
        /// </summary>
        public string GetDefaultConfiguration()
            {
            return RallarexConfiguration.defaultConfigurationXml8ChannelRallarex;
            }

        public string GetTestConfiguration()
            {
            return RallarexConfiguration.defaultConfigurationXml8ChannelRallarex;
            }

        /// <summary>
        /// Resets the current configuration to default values
        /// </summary>
        /// <remarks>
        /// This method should be called before a measurement to be able to toggle boolean
        /// values, which is not possible if they are set to true by the default configuration
        /// </remarks>
        private bool resetToDefaultConfig()
            {
            // Load discards everything the shared document held before. Attributes that
            // updateConfiguration does not set later, such as hasDucking and hasBassManagement,
            // keep the values from the default text. The method returns false only for malformed
            // XML; other exceptions reach the caller.
            XmlDocument doc = this.XmlConfiguration;
            StringReader strrdr = new StringReader(RallarexConfiguration.defaultConfigurationXml8ChannelRallarex);
            try
                {
                doc.Load(strrdr);
                }
            catch (XmlException)
                {
                return false;
                }
            return true;
            }


        /// <summary>
        /// XmlAttributeCollection's indexer returns null for an absent attribute, so reading .Value
        /// throws. The catch turns that case, and any other exception, into defaultValue.
        /// </summary>
        private static string GetSafeAttrString(ref XmlAttributeCollection attributes, string attr, string defaultValue)
            {
            try
                {
                return attributes[attr].Value;
                }
            catch
                {
                return defaultValue;
                }
            }

        /// <summary>
        /// When the string does not parse, TryParse leaves value at 0. A present but non-numeric
        /// attribute therefore gives 0, not the parsed defaultValue. The current culture is used
        /// for parsing, which matches the ToString calls in updateConfiguration.
        /// </summary>
        private static float GetSafeAttrFloat(ref XmlAttributeCollection attributes, string attr, string defaultValue)
            {
            string str = GetSafeAttrString(ref attributes, attr, defaultValue);
            float value;
            Single.TryParse(str, out value);
            return value;
            }

        /// <summary>
        /// Boolean.TryParse ignores case, so the default text's "True" and updateConfiguration's
        /// "false" both parse. Anything else, such as "1" or "yes", yields false.
        /// </summary>
        private static bool GetSafeAttrBool(ref XmlAttributeCollection attributes, string attr, string defaultValue)
            {
            string str = GetSafeAttrString(ref attributes, attr, defaultValue);
            bool value;
            Boolean.TryParse(str, out value);
            return value;
            }

        /// <summary>
        /// An unparsable or out-of-range string yields 0 because TryParse fails.
        /// </summary>
        private static int GetSafeAttrInt(ref XmlAttributeCollection attributes, string attr, string defaultValue)
            {
            string str = GetSafeAttrString(ref attributes, attr, defaultValue);
            int value;
            Int32.TryParse(str, out value);
            return value;
            }

        /// <summary>
        /// On a parse failure this returns null rather than a Version. With the "0.0" default, an
        /// absent attribute gives Version 0.0, but a present malformed one such as "abc" gives
        /// null.
        /// </summary>
        private static Version GetSafeVersion(ref XmlAttributeCollection attributes, string attr, string defaultValue)
            {
            string str = GetSafeAttrString(ref attributes, attr, defaultValue);
            Version value;
            Version.TryParse(str, out value);
            return value;
            }

        /// <summary>
        /// The attribute is read from the root element only. Malformed text throws XmlException and
        /// a null string throws ArgumentNullException; neither is caught here. A missing or
        /// unparsable newAmp gives false.
        /// </summary>
        public static bool IsNewUnit(string configuration)
            {
            XmlDocument doc = new XmlDocument();
            // With no resolver, loading does not fetch external resources such as DTDs named in
            // the text.
            doc.XmlResolver = null;
            StringReader strrdr = new StringReader(configuration);
            doc.Load(strrdr);

            XmlNamespaceManager nsMgr = new XmlNamespaceManager(doc.NameTable);
            nsMgr.AddNamespace("rallarex", "urn:rallarex-configuration");

            XmlElement root = doc.DocumentElement;
            XmlAttributeCollection attributes = root.Attributes;
            bool isNewUnit = GetSafeAttrBool(ref attributes, "newAmp", "false");

            return isNewUnit;
            }

        /// <summary>
        /// Example: a root with no isWizard attribute but with systemLayout="-1.-1.-1" returns
        /// true, because the layout is non-empty. Only a false or missing flag together with an
        /// empty or absent layout returns false. Malformed input throws, as in IsNewUnit.
        /// </summary>
        public static bool IsWizard(string configuration)
            {
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            StringReader strrdr = new StringReader(configuration);
            doc.Load(strrdr);

            XmlNamespaceManager nsMgr = new XmlNamespaceManager(doc.NameTable);
            nsMgr.AddNamespace("rallarex", "urn:rallarex-configuration");

            XmlElement root = doc.DocumentElement;
            XmlAttributeCollection attributes = root.Attributes;
            bool bIsWizard = GetSafeAttrBool(ref attributes, "isWizard", "false");
            string layout  = GetSafeAttrString(ref attributes, "systemLayout", "");
            //any amp flagged as wizard is a wizard amp, but some legacy wizard amps
            //don't have the IsWizard flag, and instead indicate their type by having a systemLayout

            return bIsWizard | !string.IsNullOrEmpty(layout);
            }
        /// <summary>
        /// Determine Configuration is part of a Sound Tools session.  Since setting a DSP offset
        /// in the Master Amp increments the current key and the Session Amp compares an internal
        /// configuration, should only compare on the last sound system measurement to prevent
        /// a subsequent measurement being rejected because of the delta in generated key value.
        /// </summary>
        /// <param name="configuration"></param>
        /// <returns></returns>
        public static bool IsSoundTools(string configuration)
            {
            // The attribute name is matched exactly, so the lowercase-t isSoundtools is the name
            // that is read. An absent or unparsable value gives false, and malformed XML throws to
            // the caller.
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            StringReader strrdr = new StringReader(configuration);
            doc.Load(strrdr);

            XmlNamespaceManager nsMgr = new XmlNamespaceManager(doc.NameTable);
            nsMgr.AddNamespace("rallarex", "urn:rallarex-configuration");

            XmlElement root = doc.DocumentElement;
            XmlAttributeCollection attributes = root.Attributes;
            bool bIsSoundTools = GetSafeAttrBool(ref attributes, "isSoundtools", "false");
            return bIsSoundTools;
        }

        /// <summary>
        /// Determine the target Amp configuration and identify any sound system
        /// settings. If not configured, return the default settings
        /// </summary>
        /// <param name="systemLayout">Identifier for the target amp speaker config</param>
        /// <param name="rallarexModel">Name of the target amp</param>
        /// <param name="configuration"></param>
        public bool ConfigureSystemLayoutFromConfiguration(ref SystemChannelLayout systemLayout, string rallarexModel, string configuration)
            {
            // Every path that reaches the end of the try block returns true; false comes only from
            // the catch blocks below.
            bool isRallarexPro = true;
            try
                {
                if (null == configuration)
                    configuration = defaultConfigurationXml8ChannelRallarex;

                XmlDocument doc = this.XmlConfiguration;
                // This clears the resolver on the shared document itself, so later loads into it,
                // including resetToDefaultConfig, also run without one.
                doc.XmlResolver = null;
                StringReader strrdr = new StringReader(configuration);
                try
                    {
                    doc.Load(strrdr);
                    }
                catch (XmlException e)
                    {
                    // Invalid amplifier text is reported and then replaced by the default, so the
                    // layout is filled from defaults instead of the call failing. If the default
                    // text also fails to load, the outer catch reports it and the method returns
                    // false.
                    string message = "Failed to read amplifier configuration (error " + e.ToString() + ")";
                    NotifyStatusMessage(message);

                    // Could not load configuration from the amp so use default configuration
                    configuration = RallarexConfiguration.defaultConfigurationXml8ChannelRallarex;
                    strrdr = new StringReader(configuration);
                    doc.Load(strrdr);

                    isRallarexPro = true;
                    }

                XmlNamespaceManager nsMgr = new XmlNamespaceManager(doc.NameTable);
                nsMgr.AddNamespace("rallarex", "urn:rallarex-configuration");

                XmlElement root = doc.DocumentElement;
                XmlAttributeCollection attributes = root.Attributes;

                // Properties are assigned one by one. An exception partway through leaves the
                // earlier ones set on systemLayout while the method returns false.
                systemLayout.RallarexModel = rallarexModel;
                systemLayout.ConfigXmlVersion = GetSafeVersion(ref attributes, "configXmlVersion", "0.0");
                // GetAttribute returns an empty string for an absent attribute, so this needs no
                // fallback.
                systemLayout.LastUpdate = root.GetAttribute("lastUpdate");
                systemLayout.Sub1TrimOffset = GetSafeAttrFloat(ref attributes, "sub1TrimOffset", "0");
                systemLayout.Sub2TrimOffset = GetSafeAttrFloat(ref attributes, "sub2TrimOffset", "0");
                systemLayout.SubTrim = GetSafeAttrFloat(ref attributes, "subTrim", "0");
                systemLayout.HasProConfig = GetSafeAttrBool(ref attributes, "proMode", "false");
                
                // SetChannelLayout, SetDistances and SetModels receive the raw attribute text, or
                // an empty string when the attribute is absent.
                string layout = GetSafeAttrString(ref attributes, "systemLayout", "");
                systemLayout.SetChannelLayout(layout);
                
                systemLayout.IsMusic = GetSafeAttrBool(ref attributes, "isMusic", "false");
                string distanceToChair = GetSafeAttrString(ref attributes, "distanceToChair", "");
                string distanceToWall = GetSafeAttrString(ref attributes, "distanceToWall", "");
                string distanceToCorner = GetSafeAttrString(ref attributes, "distanceToCorner", "");
                systemLayout.SetDistances(distanceToChair, distanceToWall, distanceToCorner);

                string models = GetSafeAttrString(ref attributes, "systemModels", "");
                systemLayout.SetModels(models);

                return isRallarexPro;
                }
            catch (XmlException e)
                {
                string message = "Failed to read amplifier configuration (error " + e.ToString() + ")";
                NotifyStatusMessage(message);
                }
            catch (Exception e)
                {
                string message = "Failed to read amplifier configuration (error " + e.ToString() + ")";
                NotifyStatusMessage(message);
                }
            // Reached only after one of the catch blocks has sent a status message.
            return false;
        }

        /// <summary>
        /// Update the Configuration (xml file used to load the AMP) to incorporate all the 
        /// settings stored in systemLayout (i.e. sound tools startup and end session values
        /// and the speaker channel layout the amp will be configuring)
        /// </summary>
        /// <param name="systemLayout">sound system channel layout</param>
        public bool updateConfiguration(SystemChannelLayout systemLayout, ref string Configuration)
            {
            // The caller's Configuration string is assigned only on success; on failure it keeps
            // its previous value.
            try
                {
                // Reset configuration to known state
                resetToDefaultConfig();

                // Update configuration element
                XmlElement root = this.XmlConfiguration.DocumentElement;
                // The root is the default document's root, so attributes not set below keep their
                // default values. channels, proMode and newAmp are always forced to the literals
                // shown, whatever the layout holds.
                root.SetAttribute("configXmlVersion", CurrentConfigXmlVersion);
                root.SetAttribute("model", systemLayout.RallarexModel);
                root.SetAttribute("lastUpdate", systemLayout.LastUpdate);

                // Update environment
                root.SetAttribute("channels", "8");
                root.SetAttribute("proMode", "false");
                root.SetAttribute("newAmp", "false");
                // bool.ToString gives "True" or "False", and float.ToString uses the current
                // culture. GetSafeAttrBool and GetSafeAttrFloat read these back case-insensitively
                // and with the same culture.
                root.SetAttribute("isMusic", systemLayout.IsMusic.ToString());
                root.SetAttribute("systemLayout", systemLayout.ChannelLayout);
                root.SetAttribute("systemModels", systemLayout.GetModelString());
                root.SetAttribute("sub1TrimOffset",systemLayout.Sub1TrimOffset.ToString());
                root.SetAttribute("sub2TrimOffset",systemLayout.Sub2TrimOffset.ToString());
                root.SetAttribute("subTrim",systemLayout.SubTrim.ToString());
                root.SetAttribute("IsWizard", "true");
                string distanceToChair;
                string distanceToWall;
                string distanceToCorner;

                // The three distance strings are produced by the layout and stored as they are
                // returned, with no checking here.
                systemLayout.GetDistanceString(out distanceToChair, out distanceToWall, out distanceToCorner);
                root.SetAttribute("distanceToChair", distanceToChair);
                root.SetAttribute("distanceToWall", distanceToWall);
                root.SetAttribute("distanceToCorner", distanceToCorner);
                
                XmlNamespaceManager nsMgr = new XmlNamespaceManager(this.XmlConfiguration.NameTable);
                nsMgr.AddNamespace("rallarex", "urn:rallarex-configuration");
                
                // This keeps the layout's version in step with the configXmlVersion attribute just
                // written. new Version throws for an unparsable CurrentConfigXmlVersion, and the
                // general catch turns that into a false return.
                systemLayout.ConfigXmlVersion = new Version(CurrentConfigXmlVersion);
                
                StringBuilder sb = new StringBuilder();
                XmlWriter xmlWriter = XmlWriter.Create(sb);
                this.XmlConfiguration.WriteTo(xmlWriter);
                // The writer buffers its output, so the StringBuilder holds the full document only
                // after Flush.
                xmlWriter.Flush();

                Configuration = sb.ToString();
                }
            catch (XmlException e)
                {
                string message = "Failed to update amplifier configuration (error " + e.ToString() + ")";
                NotifyStatusMessage(message);
                return false;
                }
            catch (Exception e)
                {
                string message = "Failed to update amplifier configuration (error " + e.ToString() + ")";
                NotifyStatusMessage(message);
                return false;
                }

            return true;
            }
        // Default configuration string
        public static string defaultConfigurationXml8ChannelRallarex =
            "<?xml version=\"1.0\" \r\n" +
            "encoding=\"utf-8\"?>\r\n" +
            "<!-- Contoso Configuration Schema -->" +
            "<rallarex:RALLAREX xmlns:rallarex=\"urn:rallarex-configuration\" \r\n" +
            "xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" \r\n" +
            "xsi:schemaLocation=\"RennedorConfiguration.xsd\" \r\n" +
            "\tmodel=\"RALLAREX 1809\" \r\n" +
            "    isWizard=\"true\"\r\n" +
            "\tlastUpdate=\"2019-06-08\"\r\n" +
            "    configXmlVersion=\"2.3\"\r\n" +
            "    newAmp=\"True\"\r\n" +
            "    proMode=\"False\"\r\n" +
            "    hasDucking=\"False\"\r\n" +
            "    hasBassManagement=\"False\"\r\n" +
            "    isMusic=\"False\"\r\n" +
            "    sub1TrimOffset=\"0\"\r\n" +
            "    sub2TrimOffset=\"0\"\r\n" +
            "    subTrim=\"0\"\r\n" +
            "\tchannels=\"8\"\r\n" +
            "    systemLayout=\"-1.-1.-1\"\r\n" +
            "    systemModels=\"-1,-1,-1,-1\"\r\n" +
            "    distanceToChair=\"-1,-1,-1,-1\"\r\n" +
            "    distanceToWall=\"-1,-1,-1,-1\"\r\n" +
            "    distanceToCorner=\"-1,-1,-1,-1\"\r\n" +
            ">\r\n" +
            "\r\n" + 
            "</rallarex:RALLAREX>";
        }
}
