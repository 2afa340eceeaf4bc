/*
 * Converts amplifier settings between XML configuration text and an Amplifier model, in both
 * directions. configureAmplifierFromConfiguration loads text into the shared XmlConfiguration
 * document. It falls back to the legacy defaultConfiguration template when the text is null or
 * malformed, then uses the root's configXmlVersion to pick a parser: exactly 0.0, which is also
 * the result when the attribute is missing, reads one attribute per setting, and any other value
 * splits a comma-separated channelAttrs string. updateConfiguration works the other way: it
 * reloads the CSV template into the same document, overwrites root and channel attributes from the
 * Amplifier, and serializes the result into the caller's string. Because both methods reuse
 * XmlConfiguration, each call replaces what the previous one left there. Exceptions caught in the
 * two public methods are reported through StatusMessage and end in a false return.
 */
using System;
using System.Linq;
using System.Text;
using System.Globalization;
using System.Windows;
using System.IO.Ports;
using System.IO;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Reactive.Concurrency;
using System.Xml;
using Microsoft.Win32;
using RALBEVAN.Events;

namespace PRO.SoundTools.Model
{
    /// <summary>
    /// Holds one XmlDocument that serves as the working copy for both loading and saving, so after
    /// updateConfiguration it no longer holds the last loaded configuration but the rewritten
    /// template.
    /// </summary>
    public sealed class RennedorConfiguration
    {
        /// <summary>
        /// Stamped into every saved configuration and onto Amp.ConfigXmlVersion by
        /// updateConfiguration. It must parse as a System.Version with at least two parts; a value
        /// such as "1" makes new Version throw, which updateConfiguration catches and reports as a
        /// failure. Any value other than 0.0 sends the saved text through the CSV parser on the
        /// next load.
        /// </summary>
        public string CurrentConfigXmlVersion = "1.2";

        /// <summary>
        /// Starts with an empty document, so XmlConfiguration has no DocumentElement until one of
        /// the load paths runs.
        /// </summary>
        public RennedorConfiguration()
        {
            this.XmlConfiguration = new XmlDocument();
        }

        /// <summary>
        /// Working document shared by configureAmplifierFromConfiguration, resetToDefaultConfig and
        /// updateConfiguration; after a load it holds the parsed input, and after an update it
        /// holds the rewritten template.
        /// </summary>
        public XmlDocument XmlConfiguration { get; internal set; }

        /// <summary>
        /// Forwards subscriptions to the private mStatusMessage event, which NotifyStatusMessage
        /// raises with the text of each caught load or save error.
        /// </summary>
        public event StatusMessageEventHandler StatusMessage
        {
            add { mStatusMessage += value; }
            remove { mStatusMessage -= value; }
        }

        /// <summary>
        /// Invokes the handlers synchronously on the calling thread and does nothing when none are
        /// attached, in which case an error shows only as the false return.
        /// </summary>
        private void NotifyStatusMessage(string message)
        {
            if (mStatusMessage != null)
            {
                mStatusMessage(this, new StatusMessageEventArg(message));
            }
        }

        private void RaiseEvent(StatusMessageEventHandler handler, StatusMessageEventArg ea)
        {
        }

        // Status events
        private event StatusMessageEventHandler mStatusMessage;

        /// <summary>
        /// Returns the CSV-format template defaultConfigurationXml, which carries a
        /// configXmlVersion attribute and so loads through createAudioChannelsVer1; this is not the
        /// legacy defaultConfiguration used as the load fallback.
        /// </summary>
        public string GetDefaultConfiguration()
        {
            return (defaultConfigurationXml);
        }

        /// <summary>
        /// Returns the testing template as text; its configXmlVersion of 2.3 also routes it through
        /// the CSV parser when loaded.
        /// </summary>
        public string GetTestConfiguration()
        {
            return (defaultTestingConfigurationXml);
        }


        /// <summary>
        /// Replaces the working document with defaultConfigurationXml and returns false only when
        /// that template fails to parse; updateConfiguration ignores the result and carries on with
        /// whatever the document then holds.
        /// </summary>
        private bool resetToDefaultConfig()
        {
            XmlDocument doc = this.XmlConfiguration;
            StringReader reader = new StringReader(defaultConfigurationXml);
            try
            {
                doc.Load(reader);
            }
            catch (XmlException)
            {
                return (false);
            }
            return (true);
        }

        /// <summary>
        /// The collection indexer yields null for a missing attribute name, and reading Value on
        /// that null throws; the catch turns this into defaultValue. A present attribute always
        /// returns its own text, even when other helpers cannot parse it.
        /// </summary>
        private string GetSafeAttrString(ref XmlAttributeCollection attributes, string attr, string defaultValue)
        {
            try
            {
                return (attributes[attr].Value);
            }
            catch
            {
                return (defaultValue);
            }
        }

        /// <summary>
        /// defaultValue only covers a missing attribute; a present value that fails to parse gives
        /// 0, not the default. Parsing uses the invariant culture.
        /// </summary>
        private float GetSafeAttrFloat(ref XmlAttributeCollection attributes, string attr, string defaultValue)
        {
            string attrValue = GetSafeAttrString(ref attributes, attr, defaultValue);
            float safeValue;
            float.TryParse(attrValue, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out safeValue);
            return (safeValue);
        }

        /// <summary>
        /// As with GetSafeAttrFloat, the default covers only a missing attribute. bool.TryParse
        /// accepts only True or False in any letter case, so "0", "1" or any other text gives
        /// false.
        /// </summary>
        private bool GetSafeAttrBool(ref XmlAttributeCollection attributes, string attr, string defaultValue)
        {
            string attrValue = GetSafeAttrString(ref attributes, attr, defaultValue);
            bool safeValue;
            bool.TryParse(attrValue, out safeValue);
            return (safeValue);
        }

        /// <summary>
        /// A missing attribute falls back to defaultValue; present but non-numeric text, or a
        /// number beyond Int32 range, gives 0 because TryParse sets its out value to zero on
        /// failure.
        /// </summary>
        private int GetSafeAttrInt(ref XmlAttributeCollection attributes, string attr, string defaultValue)
        {
            string attrValue = GetSafeAttrString(ref attributes, attr, defaultValue);
            int safeValue;
            int.TryParse(attrValue, out safeValue);
            return (safeValue);
        }

        /// <summary>
        /// Version.TryParse needs two to four dot-separated numbers, so "1.2" gives 1.2 but "2" or
        /// "abc" give null. A null result does not equal 0.0 in
        /// configureAmplifierFromConfiguration, so such a file takes the CSV path.
        /// </summary>
        private Version GetSafeVersion(ref XmlAttributeCollection attributes, string attr, string defaultValue)
        {
            string attrValue = GetSafeAttrString(ref attributes, attr, defaultValue);
            Version safeValue;
            Version.TryParse(attrValue, out safeValue);
            return (safeValue);
        }

        /// <summary>
        /// Fills Amp in place from configuration text and returns true once the channels are built.
        /// name goes to Amp.Name, and its first three letters decide Is8ChannelAmp; a name shorter
        /// than three characters makes Substring throw, which the general catch reports before
        /// returning false. On failure Amp may be left partly updated, for example with Name
        /// already set.
        /// </summary>
        public bool configureAmplifierFromConfiguration(Amplifier Amp, string name, string configuration)
        {
            bool success = true;

            try
            {
                // Null input is treated as a request for the legacy four-channel template, which
                // then takes the version 0.0 path.
                if (configuration == null)
                {
                    configuration = defaultConfiguration;
                }

                XmlDocument doc = this.XmlConfiguration;
                // With no resolver, the document does not fetch external resources such as DTDs or
                // external entities referenced by the input while loading.
                doc.XmlResolver = null;
                StringReader reader = new StringReader(configuration);
                try
                {
                    doc.Load(reader);
                }
                catch (XmlException e)
                {
                    // Malformed input is not fatal: the error is reported, the legacy template is
                    // loaded into the same document, and the method still returns true, so a true
                    // result does not prove that the caller's text was used. If the template
                    // itself failed to parse, the outer catch would return false.
                    string errorMessage = "Failed to read amplifier configuration (error " + e.ToString() + ")";
                    NotifyStatusMessage(errorMessage);
                    configuration = defaultConfiguration;
                    reader = new StringReader(configuration);
                    doc.Load(reader);
                    success = true;
                }
                // The prefix must be bound to the same namespace URI that the templates declare,
                // or the channel XPath in both builder methods selects nothing and no channel slot
                // is assigned, while the method still returns true.
                XmlNamespaceManager nsmgr = new XmlNamespaceManager(doc.NameTable);
                nsmgr.AddNamespace("rennedor", "urn:rennedor-configuration");
                XmlElement elem = doc.DocumentElement;
                XmlAttributeCollection attrs = elem.Attributes;
                Amp.Name = name;
                // A missing attribute gives 0.0, which is how the legacy defaultConfiguration,
                // having no configXmlVersion, reaches createAudioChannelsVer0; a template such as
                // defaultConfigurationXml, stamped 2.3, reaches createAudioChannelsVer1.
                Amp.ConfigXmlVersion = GetSafeVersion(ref attrs, "configXmlVersion", "0.0");
                // GetAttribute returns an empty string, not null, when lastUpdate is absent.
                Amp.LastUpdate = elem.GetAttribute("lastUpdate");
                // The comparison runs after an invariant-culture upper-casing, so a name starting
                // with dma or Dma also sets Is8ChannelAmp. The flag must be set before the
                // builders run, because createAudioChannelsVer1 passes it to each AudioChannel.
                string ampVersion = name.ToUpper(CultureInfo.InvariantCulture).Substring(0, 3);
                if (ampVersion == "DMA")
                {
                    Amp.Is8ChannelAmp = true;
                }
                else
                {
                    Amp.Is8ChannelAmp = false;
                }
                // A missing proMode, or text other than True or False, gives false.
                Amp.HasProConfig = GetSafeAttrBool(ref attrs, "proMode", "false");

                // Version equality compares every component, so only exactly 0.0 selects the
                // legacy parser; 0.0.0 does not, because a missing build part (-1) differs from a
                // zero one.
                if (Amp.ConfigXmlVersion == new Version("0.0"))
                {
                    createAudioChannelsVer0(ref Amp, ref doc, ref nsmgr);
                }
                else
                {
                    createAudioChannelsVer1(ref Amp, ref doc, ref nsmgr);
                }

                Amp.IsValid = true;
                success = Amp.IsValid ? success : false;

                return (success);

            }
            catch (XmlException e)
            {
                // An XmlException reaching this point comes from loading the fallback template;
                // like the general catch, it is reported and the method falls through to return
                // false.
                string errorMessage = "Failed to read amplifier configuration (error " + e.ToString() + ")";
                NotifyStatusMessage(errorMessage);
            }
            catch (System.Exception e)
            {
                // Any other failure lands here, such as a required attribute missing from a
                // channel element (a null Value read) or a name shorter than three characters.
                string errorMessage = "Failed to read amplifier configuration (error " + e.ToString() + ")";
                NotifyStatusMessage(errorMessage);
            }

            return (false);
        }

        /// <summary>
        /// Builds channels from the CSV format: each channel element's channelAttrs string is split
        /// on commas and passed whole to the AudioChannel constructor together with Is8ChannelAmp.
        /// The slot is chosen from the Index the new AudioChannel reports, not from element order,
        /// so elements may appear in any order. An Index outside 1 to 8 is dropped, a repeated
        /// Index overwrites the earlier channel, and slots with no matching element keep whatever
        /// Amp held before.
        /// </summary>
        private void createAudioChannelsVer1(ref Amplifier Amp, ref XmlDocument doc, ref XmlNamespaceManager nsmgr)
        {
            // 'channel' referred to in next line is element of the XML document config file, not a model channel object
            XmlNodeList nodes = doc.SelectNodes("/rennedor:RENNEDOR/rennedor:channel", nsmgr);
            foreach (XmlNode node in nodes)
            {
                XmlAttributeCollection attrs = node.Attributes;
                // A channel element without channelAttrs or status makes the indexer return null
                // and the Value read throw, which aborts the whole load through the caller's
                // catch.
                String attrsCsvString = attrs["channelAttrs"].Value;
                // Split keeps empty entries, so the trailing comma in the templates adds an empty
                // last field, and the space left by a line break inside the attribute stays
                // attached to the field that follows it.
                String[] attrsList = attrsCsvString.Split(new char[] { ',' });

                AudioChannel audioChannel = new AudioChannel(attrsList, Amp.Is8ChannelAmp);
                audioChannel.Status = attrs["status"].Value;
                // Power is reset to level 0 on every load; it is not read from the file.
                audioChannel.Power = PowerModel.CreatePowerModel(0);
                switch (audioChannel.Index)
                {
                    case 1:
                        Amp.Channel1 = audioChannel;
                        break;
                    case 2:
                        Amp.Channel2 = audioChannel;
                        break;
                    case 3:
                        Amp.Channel3 = audioChannel;
                        break;
                    case 4:
                        Amp.Channel4 = audioChannel;
                        break;
                    case 5:
                        Amp.Channel5 = audioChannel;
                        break;
                    case 6:
                        Amp.Channel6 = audioChannel;
                        break;
                    case 7:
                        Amp.Channel7 = audioChannel;
                        break;
                    case 8:
                        Amp.Channel8 = audioChannel;
                        break;
                }
            }
        }

        /// <summary>
        /// Builds channels from the legacy format, with one XML attribute per setting. channel,
        /// source, speakerProgram, compensation and status are required, because a missing one
        /// throws and aborts the load. gain, delay, mute and the three installer compensations have
        /// fallback text, and the custom EQ values go through the GetSafeAttr helpers.
        /// </summary>
        private void createAudioChannelsVer0(ref Amplifier Amp, ref XmlDocument doc, ref XmlNamespaceManager nsmgr)
        {
            // 'channel' referred to in next line is element of the XML document config file, not a model channel object
            XmlNodeList nodes = doc.SelectNodes("/rennedor:RENNEDOR/rennedor:channel", nsmgr);
            // Slot counter: legacy elements are placed in document order, so the first element
            // fills Channel1 whatever its channel attribute says. With the four-element
            // defaultConfiguration only Channel1 to Channel4 are assigned, and elements after the
            // eighth are built but not stored.
            int j = 0;
            foreach (XmlNode node in nodes)
            {
                XmlAttributeCollection attrs = node.Attributes;
                string c = attrs["channel"].Value;
                string s = attrs["source"].Value;
                string p = attrs["speakerProgram"].Value;
                string cmp = attrs["compensation"].Value;
                string status = attrs["status"].Value;
                string g, d, m, cmp1, cmp2, cmp3;
                // Each try reads an optional attribute, and its catch turns the exception from a
                // missing attribute into the fallback text.
                try
                {
                    g = attrs["gain"].Value;
                }
                catch
                {
                    g = "0";
                }
                try
                {
                    d = attrs["delay"].Value;
                }
                catch
                {
                    d = "0";
                }
                try
                {
                    m = attrs["mute"].Value;
                }
                catch
                {
                    m = "0";
                }
                // A missing installer compensation falls back to the text "None v1.1", while the
                // defaultConfiguration template itself stores "None"; either string is passed
                // unchanged to SetCurrentCompensationInstallerN.
                try
                {
                    cmp1 = attrs["compensationInstaller1"].Value;
                }
                catch (System.Exception)
                {
                    cmp1 = "None v1.1";
                }
                try
                {
                    cmp2 = attrs["compensationInstaller2"].Value;
                }
                catch (System.Exception)
                {
                    cmp2 = "None v1.1";
                }
                try
                {
                    cmp3 = attrs["compensationInstaller3"].Value;
                }
                catch (System.Exception)
                {
                    cmp3 = "None v1.1";
                }

                // Create an audio channel
                int indexValue;
                // Unparsable channel text leaves indexValue at 0; the channel is still created and
                // placed by position j.
                Int32.TryParse(c, out indexValue);
                AudioChannel audioChannel = new AudioChannel(indexValue);

                // Index is set explicitly to the parsed value, and the gain and delay factories
                // below read it back from audioChannel.Index.
                audioChannel.Index = indexValue;
                int powerValue = 0;
                double initialGainLevelValue;
                double initialDelayValue;
                bool initialMuteValue;
                // These parses use the current culture, unlike GetSafeAttrFloat, and leave 0 or
                // false on failure. The mute fallback "0" is not a valid bool, so a missing mute
                // or mute="0" gives false; only True or False in any case is honoured.
                double.TryParse(g, out initialGainLevelValue);
                double.TryParse(d, out initialDelayValue);
                bool.TryParse(m, out initialMuteValue);

                audioChannel.Gain = ChannelGain.CreateChannelGain(audioChannel.Index, initialGainLevelValue);
                audioChannel.Delay = ChannelDelay.CreateChannelDelay(audioChannel.Index, initialDelayValue);
                audioChannel.Mute = ChannelMute.CreateChannelMute(initialMuteValue);
                audioChannel.Power = PowerModel.CreatePowerModel(powerValue);
                audioChannel.SetCurrentCompensation(cmp);

                // Each installer block first calls SetCurrentCompensationInstallerN and then
                // writes EQ values onto the CompensationInstallerN that call leaves in place; if
                // the setter replaces that object, reordering would lose the EQ values.
                audioChannel.SetCurrentCompensationInstaller1(cmp1);
                // Defaults apply only to absent attributes: a missing customEQ1Frequency1 gives
                // 100 and a missing customEQ1Q1 gives 1, while a present but unparsable value
                // gives 0.
                audioChannel.CompensationInstaller1.CustomEQ1.Boost = GetSafeAttrFloat(ref attrs, "customEQ1Boost1", "0");
                audioChannel.CompensationInstaller1.CustomEQ1.Frequency = GetSafeAttrFloat(ref attrs, "customEQ1Frequency1", "100");
                audioChannel.CompensationInstaller1.CustomEQ1.Q = GetSafeAttrFloat(ref attrs, "customEQ1Q1", "1");
                // The integer is cast to FilterType without a range check, so any stored integer
                // becomes an enum value, whether or not a member has that value.
                audioChannel.CompensationInstaller1.CustomEQ1.FilterType = (PRO.SoundTools.Features.Advanced.FilterViewModel.FilterType)GetSafeAttrInt(ref attrs, "customEQ1FilterType1", "0");
                audioChannel.CompensationInstaller1.CustomEQ2.Boost = GetSafeAttrFloat(ref attrs, "customEQ2Boost1", "0");
                audioChannel.CompensationInstaller1.CustomEQ2.Frequency = GetSafeAttrFloat(ref attrs, "customEQ2Frequency1", "100");
                audioChannel.CompensationInstaller1.CustomEQ2.Q = GetSafeAttrFloat(ref attrs, "customEQ2Q1", "1");
                audioChannel.CompensationInstaller1.CustomEQ2.FilterType = (PRO.SoundTools.Features.Advanced.FilterViewModel.FilterType)GetSafeAttrInt(ref attrs, "customEQ2FilterType1", "0");

                audioChannel.SetCurrentCompensationInstaller2(cmp2);
                audioChannel.CompensationInstaller2.CustomEQ1.Boost = GetSafeAttrFloat(ref attrs, "customEQ1Boost2", "0");
                audioChannel.CompensationInstaller2.CustomEQ1.Frequency = GetSafeAttrFloat(ref attrs, "customEQ1Frequency2", "100");
                audioChannel.CompensationInstaller2.CustomEQ1.Q = GetSafeAttrFloat(ref attrs, "customEQ1Q2", "1");
                audioChannel.CompensationInstaller2.CustomEQ1.FilterType = (PRO.SoundTools.Features.Advanced.FilterViewModel.FilterType)GetSafeAttrInt(ref attrs, "customEQ1FilterType2", "0");
                audioChannel.CompensationInstaller2.CustomEQ2.Boost = GetSafeAttrFloat(ref attrs, "customEQ2Boost2", "0");
                audioChannel.CompensationInstaller2.CustomEQ2.Frequency = GetSafeAttrFloat(ref attrs, "customEQ2Frequency2", "100");
                audioChannel.CompensationInstaller2.CustomEQ2.Q = GetSafeAttrFloat(ref attrs, "customEQ2Q2", "1");
                audioChannel.CompensationInstaller2.CustomEQ2.FilterType = (PRO.SoundTools.Features.Advanced.FilterViewModel.FilterType)GetSafeAttrInt(ref attrs, "customEQ2FilterType2", "0");

                audioChannel.SetCurrentCompensationInstaller3(cmp3);
                audioChannel.CompensationInstaller3.CustomEQ1.Boost = GetSafeAttrFloat(ref attrs, "customEQ1Boost3", "0");
                audioChannel.CompensationInstaller3.CustomEQ1.Frequency = GetSafeAttrFloat(ref attrs, "customEQ1Frequency3", "100");
                audioChannel.CompensationInstaller3.CustomEQ1.Q = GetSafeAttrFloat(ref attrs, "customEQ1Q3", "1");
                audioChannel.CompensationInstaller3.CustomEQ1.FilterType = (PRO.SoundTools.Features.Advanced.FilterViewModel.FilterType)GetSafeAttrInt(ref attrs, "customEQ1FilterType3", "0");
                audioChannel.CompensationInstaller3.CustomEQ2.Boost = GetSafeAttrFloat(ref attrs, "customEQ2Boost3", "0");
                audioChannel.CompensationInstaller3.CustomEQ2.Frequency = GetSafeAttrFloat(ref attrs, "customEQ2Frequency3", "100");
                audioChannel.CompensationInstaller3.CustomEQ2.Q = GetSafeAttrFloat(ref attrs, "customEQ2Q3", "1");
                audioChannel.CompensationInstaller3.CustomEQ2.FilterType = (PRO.SoundTools.Features.Advanced.FilterViewModel.FilterType)GetSafeAttrInt(ref attrs, "customEQ2FilterType3", "0");

                audioChannel.SetCurrentSpeaker(p);
                audioChannel.SetCurrentSource(s);
                audioChannel.Status = status;
                // Cleared after every setter above, so a freshly loaded channel reads as
                // unmodified; updateConfiguration uses IsModified to decide whether to mark the
                // channel Programmed.
                audioChannel.IsModified = false;

                switch (j)
                {
                    case 0:
                        Amp.Channel1 = audioChannel;
                        break;
                    case 1:
                        Amp.Channel2 = audioChannel;
                        break;
                    case 2:
                        Amp.Channel3 = audioChannel;
                        break;
                    case 3:
                        Amp.Channel4 = audioChannel;
                        break;
                    case 4:
                        Amp.Channel5 = audioChannel;
                        break;
                    case 5:
                        Amp.Channel6 = audioChannel;
                        break;
                    case 6:
                        Amp.Channel7 = audioChannel;
                        break;
                    case 7:
                        Amp.Channel8 = audioChannel;
                        break;
                }
                j++;
            }
        }

        /// <summary>
        /// Writes Amp out as XML text, assigns it to Configuration and returns true; on failure
        /// Configuration keeps the value passed in and false is returned. Successful output uses
        /// the CSV layout of defaultConfigurationXml and is stamped with CurrentConfigXmlVersion,
        /// so it loads back through createAudioChannelsVer1 even when Amp came from a legacy file.
        /// </summary>
        public bool updateConfiguration(Amplifier Amp, ref string Configuration)
        {
            try
            {
                // Starts from the template rather than from the last loaded document, so any
                // attribute not rewritten below, including both attributes of a channel element
                // whose Amp slot is null, keeps the template's value.
                resetToDefaultConfig();

                XmlElement elem = this.XmlConfiguration.DocumentElement;
                // Overwrites the template's own configXmlVersion of 2.3 with
                // CurrentConfigXmlVersion, 1.2 by default, and the next line group replaces its
                // channels count of 4 with 8.
                elem.SetAttribute("configXmlVersion", this.CurrentConfigXmlVersion);
                elem.SetAttribute("model", Amp.Name);
                elem.SetAttribute("firmwareVersion", Amp.Version);
                elem.SetAttribute("lastUpdate", Amp.LastUpdate);
                elem.SetAttribute("channels", "8");
                // bool.ToString gives True or False, which GetSafeAttrBool parses back into
                // Amp.HasProConfig when the text is loaded again.
                elem.SetAttribute("proMode", App.IsPro.ToString());

                XmlNamespaceManager nsmgr = new XmlNamespaceManager(XmlConfiguration.NameTable);
                nsmgr.AddNamespace("rennedor", "urn:rennedor-configuration");
                // 'channel' referred to in next line is element of the XML document config file, not a model channel object
                XmlNodeList nodes = XmlConfiguration.SelectNodes("/rennedor:RENNEDOR/rennedor:channel", nsmgr);
                // Elements are matched to channels by position: the template has eight channel
                // elements, so j runs from 0 to 7 and pairs them with Channel1 to Channel8.
                int j = 0;
                foreach (XmlNode node in nodes)
                {
                    XmlAttributeCollection attrs = node.Attributes;

                    AudioChannel audioChannel = null;
                    switch (j)
                    {
                        case 0:
                            audioChannel = Amp.Channel1;
                            break;
                        case 1:
                            audioChannel = Amp.Channel2;
                            break;
                        case 2:
                            audioChannel = Amp.Channel3;
                            break;
                        case 3:
                            audioChannel = Amp.Channel4;
                            break;
                        case 4:
                            audioChannel = Amp.Channel5;
                            break;
                        case 5:
                            audioChannel = Amp.Channel6;
                            break;
                        case 6:
                            audioChannel = Amp.Channel7;
                            break;
                        case 7:
                            audioChannel = Amp.Channel8;
                            break;
                    }

                    // A null channel leaves that element's template channelAttrs and status
                    // untouched.
                    if (audioChannel != null)
                    {
                        attrs["channelAttrs"].Value = audioChannel.GetConfigString();
                        // The mark is made on the model as well as in the XML, so the channel
                        // object keeps Status Programmed after saving; IsModified itself is not
                        // cleared here.
                        if (audioChannel.IsModified)
                        {
                            audioChannel.Status = "Programmed";
                        }
                        attrs["status"].Value = audioChannel.Status;
                    }

                    j++;
                }

                // Set after the channel loop, so Amp reports the version just written; if an
                // earlier step threw, the old value stays.
                Amp.ConfigXmlVersion = new Version(this.CurrentConfigXmlVersion);

                StringBuilder sb = new StringBuilder();
                // XmlWriter buffers its output, so the Flush below is needed before reading sb;
                // without it part or all of the document could be missing from the string.
                XmlWriter xmlw = XmlWriter.Create(sb);
                this.XmlConfiguration.WriteTo(xmlw);
                xmlw.Flush();

                Configuration = sb.ToString();

                return (true);
            }
            catch (XmlException e)
            {
                string errorMessage = "Failed to update amplifier configuration (error " + e.ToString() + ")";
                NotifyStatusMessage(errorMessage);
            }
            catch (System.Exception e)
            {
                string errorMessage = "Failed to update amplifier configuration (error " + e.ToString() + ")";
                NotifyStatusMessage(errorMessage);
            }
            return (false);
        }



        /// <summary>
        /// CSV-format template with eight channel elements, loaded by resetToDefaultConfig and
        /// returned by GetDefaultConfiguration. Each channelAttrs value continues onto a second
        /// line inside the attribute; XML attribute normalization turns that line break into a
        /// space, so the field after it begins with spaces. Its root gives channels 4 and
        /// configXmlVersion 2.3, both rewritten by updateConfiguration.
        /// </summary>
        public static string defaultConfigurationXml = @"<?xml version=""1.0"" encoding=""utf-8""?>
<!-- Professional Home Cinema Configuration Schema -->
<rennedor:RENNEDOR xmlns:rennedor=""urn:rennedor-configuration"" 
xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" 
xsi:schemaLocation=""RennedorConfiguration.xsd"" 
	model=""RENNEDOR 1152"" 
	lastUpdate=""2013-05-30""
    configXmlVersion=""2.3""
    proMode=""False""
	channels=""4"">
  <rennedor:channel
	channelAttrs=""1,0,0,1.1.0,1.1.1,False,5.1.1,0,100,1,0,False,0,100,1,0,False,5.1.1,0,100,1,0,False,
                   0,100,1,0,False,5.1.1,0,100,1,0,False,0,100,1,0,False,5.1.1,0,100,1,0,False,0,100,1,0,False,""
	status=""N/A"" />
  <rennedor:channel 
	channelAttrs=""2,0,0,2.1.0,1.1.1,False,5.1.1,0,100,1,0,False,0,100,1,0,False,5.1.1,0,100,1,0,False,
                   0,100,1,0,False,5.1.1,0,100,1,0,False,0,100,1,0,False,5.1.1,0,100,1,0,False,0,100,1,0,False,""
	status=""N/A"" />
  <rennedor:channel
	channelAttrs=""3,0,0,3.1.0,1.1.1,False,5.1.1,0,100,1,0,False,0,100,1,0,False,5.1.1,0,100,1,0,False,
                   0,100,1,0,False,5.1.1,0,100,1,0,False,0,100,1,0,False,5.1.1,0,100,1,0,False,0,100,1,0,False,""
	status=""N/A"" />
  <rennedor:channel
	channelAttrs=""4,0,0,4.1.0,1.1.1,False,5.1.1,0,100,1,0,False,0,100,1,0,False,5.1.1,0,100,1,0,False,
                   0,100,1,0,False,5.1.1,0,100,1,0,False,0,100,1,0,False,5.1.1,0,100,1,0,False,0,100,1,0,False,""
	status=""N/A"" />
  <rennedor:channel
	channelAttrs=""5,0,0,6.1.0,1.1.1,False,5.1.1,0,100,1,0,False,0,100,1,0,False,5.1.1,0,100,1,0,False,
                   0,100,1,0,False,5.1.1,0,100,1,0,False,0,100,1,0,False,5.1.1,0,100,1,0,False,0,100,1,0,False,""
	status=""N/A"" />
  <rennedor:channel 
	channelAttrs=""6,0,0,7.1.0,1.1.1,False,5.1.1,0,100,1,0,False,0,100,1,0,False,5.1.1,0,100,1,0,False,
                   0,100,1,0,False,5.1.1,0,100,1,0,False,0,100,1,0,False,5.1.1,0,100,1,0,False,0,100,1,0,False,""
	status=""N/A"" />
  <rennedor:channel
	channelAttrs=""7,0,0,8.1.0,1.1.1,False,5.1.1,0,100,1,0,False,0,100,1,0,False,5.1.1,0,100,1,0,False,
                   0,100,1,0,False,5.1.1,0,100,1,0,False,0,100,1,0,False,5.1.1,0,100,1,0,False,0,100,1,0,False,""
	status=""N/A"" />
  <rennedor:channel
	channelAttrs=""8,0,0,9.1.0,1.1.1,False,5.1.1,0,100,1,0,False,0,100,1,0,False,5.1.1,0,100,1,0,False,
                   0,100,1,0,False,5.1.1,0,100,1,0,False,0,100,1,0,False,5.1.1,0,100,1,0,False,0,100,1,0,False,""
	status=""N/A"" />
</rennedor:RENNEDOR>";

        /// <summary>
        /// Testing variant of the CSV template, identical to defaultConfigurationXml except that
        /// each channel's fifth comma-separated field is 3.1.1 instead of 1.1.1.
        /// </summary>
        public static string defaultTestingConfigurationXml = @"<?xml version=""1.0"" encoding=""utf-8""?>
<!-- Professional Home Cinema Configuration Schema -->
<rennedor:RENNEDOR xmlns:rennedor=""urn:rennedor-configuration"" 
xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" 
xsi:schemaLocation=""RennedorConfiguration.xsd"" 
	model=""RENNEDOR 1152"" 
	lastUpdate=""2013-05-30""
    configXmlVersion=""2.3""
    proMode=""False""
	channels=""4"">
  <rennedor:channel
	channelAttrs=""1,0,0,1.1.0,3.1.1,False,5.1.1,0,100,1,0,False,0,100,1,0,False,5.1.1,0,100,1,0,False,
                   0,100,1,0,False,5.1.1,0,100,1,0,False,0,100,1,0,False,5.1.1,0,100,1,0,False,0,100,1,0,False,""
	status=""N/A"" />
  <rennedor:channel 
	channelAttrs=""2,0,0,2.1.0,3.1.1,False,5.1.1,0,100,1,0,False,0,100,1,0,False,5.1.1,0,100,1,0,False,
                   0,100,1,0,False,5.1.1,0,100,1,0,False,0,100,1,0,False,5.1.1,0,100,1,0,False,0,100,1,0,False,""
	status=""N/A"" />
  <rennedor:channel
	channelAttrs=""3,0,0,3.1.0,3.1.1,False,5.1.1,0,100,1,0,False,0,100,1,0,False,5.1.1,0,100,1,0,False,
                   0,100,1,0,False,5.1.1,0,100,1,0,False,0,100,1,0,False,5.1.1,0,100,1,0,False,0,100,1,0,False,""
	status=""N/A"" />
  <rennedor:channel
	channelAttrs=""4,0,0,4.1.0,3.1.1,False,5.1.1,0,100,1,0,False,0,100,1,0,False,5.1.1,0,100,1,0,False,
                   0,100,1,0,False,5.1.1,0,100,1,0,False,0,100,1,0,False,5.1.1,0,100,1,0,False,0,100,1,0,False,""
	status=""N/A"" />
  <rennedor:channel
	channelAttrs=""5,0,0,6.1.0,3.1.1,False,5.1.1,0,100,1,0,False,0,100,1,0,False,5.1.1,0,100,1,0,False,
                   0,100,1,0,False,5.1.1,0,100,1,0,False,0,100,1,0,False,5.1.1,0,100,1,0,False,0,100,1,0,False,""
	status=""N/A"" />
  <rennedor:channel 
	channelAttrs=""6,0,0,7.1.0,3.1.1,False,5.1.1,0,100,1,0,False,0,100,1,0,False,5.1.1,0,100,1,0,False,
                   0,100,1,0,False,5.1.1,0,100,1,0,False,0,100,1,0,False,5.1.1,0,100,1,0,False,0,100,1,0,False,""
	status=""N/A"" />
  <rennedor:channel
	channelAttrs=""7,0,0,8.1.0,3.1.1,False,5.1.1,0,100,1,0,False,0,100,1,0,False,5.1.1,0,100,1,0,False,
                   0,100,1,0,False,5.1.1,0,100,1,0,False,0,100,1,0,False,5.1.1,0,100,1,0,False,0,100,1,0,False,""
	status=""N/A"" />
  <rennedor:channel
	channelAttrs=""8,0,0,9.1.0,3.1.1,False,5.1.1,0,100,1,0,False,0,100,1,0,False,5.1.1,0,100,1,0,False,
                   0,100,1,0,False,5.1.1,0,100,1,0,False,0,100,1,0,False,5.1.1,0,100,1,0,False,0,100,1,0,False,""
	status=""N/A"" />
</rennedor:RENNEDOR>";

        /// <summary>
        /// Eight-channel CSV template whose root gives channels 8 and configXmlVersion 2.2. Unlike
        /// defaultConfigurationXml, every channel's fourth field is 1.1.0, and its non-0.0 version
        /// routes it to createAudioChannelsVer1 when loaded.
        /// </summary>
        public static string defaultConfigurationXml8Channel = @"<?xml version=""1.0"" encoding=""utf-8""?>
<!-- Professional Home Cinema Configuration Schema -->
<rennedor:RENNEDOR xmlns:rennedor=""urn:rennedor-configuration"" 
xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" 
xsi:schemaLocation=""RennedorConfiguration.xsd"" 
	model=""RENNEDOR 1152"" 
	lastUpdate=""2013-03-08""
    configXmlVersion=""2.2""
    proMode=""False""
	channels=""8"">
  <rennedor:channel
	channelAttrs=""1,0,0,1.1.0,1.1.1,False,5.1.1,0,100,1,0,False,0,100,1,0,False,5.1.1,0,100,1,0,False,
                   0,100,1,0,False,5.1.1,0,100,1,0,False,0,100,1,0,False,5.1.1,0,100,1,0,False,0,100,1,0,False,""
	status=""N/A"" />
  <rennedor:channel 
	channelAttrs=""2,0,0,1.1.0,1.1.1,False,5.1.1,0,100,1,0,False,0,100,1,0,False,5.1.1,0,100,1,0,False,
                   0,100,1,0,False,5.1.1,0,100,1,0,False,0,100,1,0,False,5.1.1,0,100,1,0,False,0,100,1,0,False,""
	status=""N/A"" />
  <rennedor:channel
	channelAttrs=""3,0,0,1.1.0,1.1.1,False,5.1.1,0,100,1,0,False,0,100,1,0,False,5.1.1,0,100,1,0,False,
                   0,100,1,0,False,5.1.1,0,100,1,0,False,0,100,1,0,False,5.1.1,0,100,1,0,False,0,100,1,0,False,""
	status=""N/A"" />
  <rennedor:channel
	channelAttrs=""4,0,0,1.1.0,1.1.1,False,5.1.1,0,100,1,0,False,0,100,1,0,False,5.1.1,0,100,1,0,False,
                   0,100,1,0,False,5.1.1,0,100,1,0,False,0,100,1,0,False,5.1.1,0,100,1,0,False,0,100,1,0,False,""
	status=""N/A"" />
  <rennedor:channel
	channelAttrs=""5,0,0,1.1.0,1.1.1,False,5.1.1,0,100,1,0,False,0,100,1,0,False,5.1.1,0,100,1,0,False,
                   0,100,1,0,False,5.1.1,0,100,1,0,False,0,100,1,0,False,5.1.1,0,100,1,0,False,0,100,1,0,False,""
	status=""N/A"" />
  <rennedor:channel 
	channelAttrs=""6,0,0,1.1.0,1.1.1,False,5.1.1,0,100,1,0,False,0,100,1,0,False,5.1.1,0,100,1,0,False,
                   0,100,1,0,False,5.1.1,0,100,1,0,False,0,100,1,0,False,5.1.1,0,100,1,0,False,0,100,1,0,False,""
	status=""N/A"" />
  <rennedor:channel
	channelAttrs=""7,0,0,1.1.0,1.1.1,False,5.1.1,0,100,1,0,False,0,100,1,0,False,5.1.1,0,100,1,0,False,
                   0,100,1,0,False,5.1.1,0,100,1,0,False,0,100,1,0,False,5.1.1,0,100,1,0,False,0,100,1,0,False,""
	status=""N/A"" />
  <rennedor:channel
	channelAttrs=""8,0,0,1.1.0,1.1.1,False,5.1.1,0,100,1,0,False,0,100,1,0,False,5.1.1,0,100,1,0,False,
                   0,100,1,0,False,5.1.1,0,100,1,0,False,0,100,1,0,False,5.1.1,0,100,1,0,False,0,100,1,0,False,""
	status=""N/A"" />
</rennedor:RENNEDOR>";
        /// <summary>
        /// Legacy per-attribute template, used as the fallback for null or malformed input in
        /// configureAmplifierFromConfiguration. It has no configXmlVersion, so it loads through
        /// createAudioChannelsVer0, and with four channel elements it fills only Channel1 to
        /// Channel4. Its mute values of 0 load as false because bool.TryParse rejects 0.
        /// </summary>
        public static string defaultConfiguration = @"<?xml version=""1.0"" encoding=""utf-8""?>
<!-- Professional Home Cinema Configuration Schema -->
<rennedor:RENNEDOR xmlns:rennedor=""urn:rennedor-configuration"" 
xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" 
xsi:schemaLocation=""RennedorConfiguration.xsd"" 
	model=""RENNEDOR 1152"" 
	lastUpdate=""2009-08-08""
	channels=""4"">
  <rennedor:channel
	channel=""1""
	gain=""0""
    delay=""0""
	source = ""Channel 1""
	speakerProgram=""None"" 
	compensation=""None"" 
    compensationInstaller1=""None"" 
    customEQ1Boost1=""0""
    customEQ1Bypass1=""0""
    customEQ1Frequency1=""100""
    customEQ1Q1=""1""
    customEQ1FilterType1=""0""
    customEQ2Boost1=""0""
    customEQ2Bypass1=""0""
    customEQ2Frequency1=""100""
    customEQ2Q1=""1""
    customEQ2FilterType1=""0""
    compensationInstaller2=""None""
    customEQ1Boost2=""0""
    customEQ1Bypass2=""0""
    customEQ1Frequency2=""100""
    customEQ1Q2=""1""
    customEQ1FilterType2=""0""
    customEQ2Boost2=""0""
    customEQ2Bypass2=""0""
    customEQ2Frequency2=""100""
    customEQ2Q2=""1""
    customEQ2FilterType2=""0""
    compensationInstaller3=""None""
    customEQ1Boost3=""0""
    customEQ1Bypass3=""0""
    customEQ1Frequency3=""100""
    customEQ1Q3=""0""
    customEQ1FilterType3=""0""
    customEQ2Boost3=""0""
    customEQ2Bypass3=""0""
    customEQ2Frequency3=""100""
    customEQ2Q3=""1""
    customEQ2FilterType3=""0""
	mute=""0""
    status=""N/A"" />
  <rennedor:channel 
	channel=""2""
	gain=""0""
    delay=""0""
	source = ""Channel 2""
	speakerProgram=""None""
	compensation=""None"" 
    compensationInstaller1=""None"" 
    customEQ1Boost1=""0""
    customEQ1Bypass1=""0""
    customEQ1Frequency1=""100""
    customEQ1Q1=""1""
    customEQ1FilterType1=""0""
    customEQ2Boost1=""0""
    customEQ2Bypass1=""0""
    customEQ2Frequency1=""100""
    customEQ2Q1=""1""
    customEQ2FilterType1=""0""
    compensationInstaller2=""None""
    customEQ1Boost2=""0""
    customEQ1Bypass2=""0""
    customEQ1Frequency2=""100""
    customEQ1Q2=""1""
    customEQ1FilterType2=""0""
    customEQ2Boost2=""0""
    customEQ2Bypass2=""0""
    customEQ2Frequency2=""100""
    customEQ2Q2=""1""
    customEQ2FilterType2=""0""
    compensationInstaller3=""None""
    customEQ1Boost3=""0""
    customEQ1Bypass3=""0""
    customEQ1Frequency3=""100""
    customEQ1Q3=""0""
    customEQ1FilterType3=""0""
    customEQ2Boost3=""0""
    customEQ2Bypass3=""0""
    customEQ2Frequency3=""100""
    customEQ2Q3=""1""
    customEQ2FilterType3=""0""
    mute=""0""
	status=""N/A"" />
  <rennedor:channel
	channel=""3""
	gain=""0""
    delay=""0""
	source = ""Channel 3""
	speakerProgram=""None"" 
	compensation=""None"" 
    compensationInstaller1=""None"" 
    customEQ1Boost1=""0""
    customEQ1Bypass1=""0""
    customEQ1Frequency1=""100""
    customEQ1Q1=""1""
    customEQ1FilterType1=""0""
    customEQ2Boost1=""0""
    customEQ2Bypass1=""0""
    customEQ2Frequency1=""100""
    customEQ2Q1=""1""
    customEQ2FilterType1=""0""
    compensationInstaller2=""None""
    customEQ1Boost2=""0""
    customEQ1Bypass2=""0""
    customEQ1Frequency2=""100""
    customEQ1Q2=""1""
    customEQ1FilterType2=""0""
    customEQ2Boost2=""0""
    customEQ2Bypass2=""0""
    customEQ2Frequency2=""100""
    customEQ2Q2=""1""
    customEQ2FilterType2=""0""
    compensationInstaller3=""None""
    customEQ1Boost3=""0""
    customEQ1Bypass3=""0""
    customEQ1Frequency3=""100""
    customEQ1Q3=""0""
    customEQ1FilterType3=""0""
    customEQ2Boost3=""0""
    customEQ2Bypass3=""0""
    customEQ2Frequency3=""100""
    customEQ2Q3=""1""
    customEQ2FilterType3=""0""
    mute=""0""
	status=""N/A"" />
  <rennedor:channel
	channel=""4""
	gain=""0""
    delay=""0""
	source = ""Channel 4""
	speakerProgram=""None"" 
	compensation=""None"" 
    compensationInstaller1=""None"" 
    customEQ1Boost1=""0""
    customEQ1Bypass1=""0""
    customEQ1Frequency1=""100""
    customEQ1Q1=""1""
    customEQ1FilterType1=""0""
    customEQ2Boost1=""0""
    customEQ2Bypass1=""0""
    customEQ2Frequency1=""100""
    customEQ2Q1=""1""
    customEQ2FilterType1=""0""
    compensationInstaller2=""None""
    customEQ1Boost2=""0""
    customEQ1Bypass2=""0""
    customEQ1Frequency2=""100""
    customEQ1Q2=""1""
    customEQ1FilterType2=""0""
    customEQ2Boost2=""0""
    customEQ2Bypass2=""0""
    customEQ2Frequency2=""100""
    customEQ2Q2=""1""
    customEQ2FilterType2=""0""
    compensationInstaller3=""None""
    customEQ1Boost3=""0""
    customEQ1Bypass3=""0""
    customEQ1Frequency3=""100""
    customEQ1Q3=""0""
    customEQ1FilterType3=""0""
    customEQ2Boost3=""0""
    customEQ2Bypass3=""0""
    customEQ2Frequency3=""100""
    customEQ2Q3=""1""
    customEQ2FilterType3=""0""
    mute=""0"" 
	status=""N/A"" />
</rennedor:RENNEDOR>";
    }

}
