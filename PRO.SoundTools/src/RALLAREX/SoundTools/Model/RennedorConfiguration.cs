/*
 * Converts amplifier settings between XML configuration text in the urn:rallarex-configuration
 * namespace and an Amplifier object, and holds the built-in template documents used when no saved
 * configuration exists. Every public operation loads text into the one shared XmlConfiguration
 * document, so each call replaces what the previous call left there and nothing carries over
 * between calls except that document. Loading goes configureAmplifierFromConfiguration →
 * createAudioChannelsVer1, which fills the amplifier's channel slots from the channel elements.
 * Saving goes the other way: updateConfiguration reloads the default template, overwrites root and
 * channel attributes from the amplifier, and serializes the result into the caller's string. Parse
 * and read failures are reported through the StatusMessage event rather than thrown.
 */
using System;
using System.Linq;
using System.Text;
using System.Xml;
using System.IO;
using RALBEVAN.Communication;
using System.Windows.Controls;
using RALBEVAN.Events;

namespace RALLAREX.SoundTools.Model
{
   /// <summary>
   /// Instances are not stateless helpers: each holds one XmlDocument that every load and save
   /// method reuses, so two calls on the same instance must not overlap, and the document's content
   /// after a call reflects only that call's input.
   /// </summary>
   public sealed class RennedorConfiguration
    {
       //so I can support versioning of the saved config files
       public string CurrentConfigXmlVersion = "2.3";

       /// <summary>
       /// The document starts empty; it only gets content once one of the load methods, or
       /// resetToDefaultConfig, reads a string into it.
       /// </summary>
       public RennedorConfiguration()
       {
        XmlConfiguration = new System.Xml.XmlDocument();
    }      
       /// <summary>
       /// Replaced wholesale by each Load call rather than reassigned, so callers holding this
       /// reference see the content of whatever call ran last.
       /// </summary>
       public XmlDocument XmlConfiguration
       {
           get;
           internal set;
       }

      /// <summary>
      /// Explicit accessors forward subscriptions to the private mStatusMessage event, so only this
      /// class can raise it, through NotifyStatusMessage.
      /// </summary>
      public event StatusMessageEventHandler StatusMessage
        {
            add
            {
                mStatusMessage += value;
            }
            remove
            {
                mStatusMessage -= value;
            }
        }

        private event StatusMessageEventHandler mStatusMessage;

        /// <summary>
        /// Raises StatusMessage synchronously on the calling thread; the null check skips the call
        /// when nobody has subscribed, since invoking a null delegate would throw.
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

       /// <summary>
       /// Returns the current value of the public static field, so any reassignment of
       /// defaultConfigurationXml elsewhere is reflected here and in every load fallback that uses
       /// it.
       /// </summary>
       public string GetDefaultConfiguration()
       {
           return defaultConfigurationXml;
       }

       /// <summary>
       /// Same pattern as GetDefaultConfiguration, returning the eight-channel factory template
       /// text.
       /// </summary>
       public string GetFactoryConfiguration()
       {
           return defaultFactoryConfigurationXml;
       }

       /// <summary>
       /// Returns the testing template, which differs from the default template in the fifth
       /// comma-separated field of each channel's channelAttrs.
       /// </summary>
       public string GetTestConfiguration()
       {
           return defaultTestingConfigurationXml;
       }

       /// <summary>
       /// Replaces the shared document's content with the default template; returns false only when
       /// that text fails to parse, in which case the document may be left in a partial or empty
       /// state.
       /// </summary>
       private bool resetToDefaultConfig()
       {
           XmlDocument doc = XmlConfiguration;
           // The static field is read at call time, so the document always mirrors the template
           // text as it stands at that moment.
           StringReader stringReader = new StringReader(RennedorConfiguration.defaultConfigurationXml);
           try
           {
               doc.Load(stringReader);
           }
           catch (XmlException e)
           {
               return false;
           }

           return true;
       }

 #region Amplifier configuration methods

 /// <summary>
 /// The indexer returns null for a missing attribute, so the .Value access throws
 /// NullReferenceException, which the bare catch turns into defaultValue. Example: attributes
 /// without "bridgedState" and default "0,0,0" give "0,0,0". A present but empty attribute returns
 /// "" and not the default.
 /// </summary>
 private string GetSafeAttrString(ref XmlAttributeCollection attributes, string attr, string defaultValue)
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
       /// The default is applied only when the attribute is absent; a present but unparsable value
       /// such as "abc" makes float.TryParse fail, leaving value at 0. Parsing follows the current
       /// culture, so "1.5" may fail where the decimal separator is a comma.
       /// </summary>
       private float GetSafeAttrFloat(ref XmlAttributeCollection attributes, string attr, string defaultValue)
       {
           string strValue = GetSafeAttrString(ref attributes, attr, defaultValue);
           float value;
           float.TryParse(strValue, out value);
           return value;
       }

 /// <summary>
 /// bool.TryParse ignores case and surrounding whitespace, so the "False" and "True" written by the
 /// templates and by bool.ToString parse correctly. A value such as "1" or "yes" fails and yields
 /// false, the same as the default.
 /// </summary>
 private bool GetSafeAttrBool(ref XmlAttributeCollection attributes, string attr, string defaultValue)
 {
     string strValue = GetSafeAttrString(ref attributes, attr, defaultValue);
     bool value;
     bool.TryParse(strValue, out value);
     return value;
 }

 /// <summary>
 /// Example: "8" gives 8, while "8.0" or "" fails TryParse and yields 0, even though a default was
 /// supplied.
 /// </summary>
 private int GetSafeAttrInt(ref XmlAttributeCollection attributes, string attr, string defaultValue)
 {
     string strValue = GetSafeAttrString(ref attributes, attr, defaultValue);
     int value;
     int.TryParse(strValue, out value);
     return value;
 }

 /// <summary>
 /// Version.TryParse needs at least major.minor: "2.3" gives 2.3 and a missing attribute gives 0.0
 /// from the default, but "2" or "abc" fails and returns null, so callers can receive a null
 /// Version.
 /// </summary>
 private Version GetSafeVersion(ref XmlAttributeCollection attributes, string attr, string defaultValue)
 {
     string strValue = GetSafeAttrString(ref attributes, attr, defaultValue);
     Version value;
     Version.TryParse(strValue, out value);
     return value;
 }

       /// <summary>
       /// Loads the given XML into the shared document, sets bridgedState on the root element
       /// (adding it or replacing an old value), and writes the serialized document back into
       /// Configuration. When the input is not well-formed XML, the XmlException is caught,
       /// Configuration is left as it was, and the method still returns true.
       /// </summary>
       public bool AddPropertyToConfig(string bridgedString, ref string Configuration)
       {
           XmlDocument doc = XmlConfiguration;
           StringReader stringReader = new StringReader(Configuration);
           try
           {

               // The load replaces whatever the shared document held, so this must succeed before
               // the root element below refers to the new content.
               doc.Load(stringReader);
               XmlNamespaceManager nsmgr = new
                  XmlNamespaceManager(doc.NameTable);
               nsmgr.AddNamespace("rallarex", "urn:rallarex-configuration");


               XmlElement root = doc.DocumentElement;
               XmlAttributeCollection attributes = root.Attributes;
               // Any string is accepted and stored verbatim; GetBridgedStatConfig reads it back
               // from this same attribute.
               root.SetAttribute("bridgedState", bridgedString);

               // update the current configuration
               System.Text.StringBuilder sb = new System.Text.StringBuilder();
               // XmlWriter.Create over a StringBuilder collects the whole document as text in
               // memory; Flush is required so buffered output reaches sb before ToString runs.
               XmlWriter xmlWriter = XmlWriter.Create(sb);
               XmlConfiguration.WriteTo(xmlWriter);
               xmlWriter.Flush();

               // The caller's string is replaced only here, after serialization finishes, so a
               // failure earlier leaves it untouched.
               Configuration = sb.ToString();

           }
           catch (XmlException e)
           {
           }

          
           return true;
       }

 /// <summary>
 /// Reads bridgedState from the root of the given XML and returns "0,0,0" when the attribute is
 /// absent or the text cannot be parsed. As a side effect the shared document ends up holding this
 /// configuration.
 /// </summary>
 public string GetBridgedStatConfig(string Configuration)
 {
     // Preset to the default so the XmlException path below returns "0,0,0" without further
     // handling.
     string result = "0,0,0";
     XmlDocument doc = XmlConfiguration;
     StringReader stringReader = new StringReader(Configuration);
     try
     {

         doc.Load(stringReader);
         XmlNamespaceManager nsmgr = new
            XmlNamespaceManager(doc.NameTable);
         nsmgr.AddNamespace("rallarex", "urn:rallarex-configuration");


         XmlElement root = doc.DocumentElement;
         XmlAttributeCollection attributes = root.Attributes;
         // A well-formed document without the attribute also yields "0,0,0" through
         // GetSafeAttrString's default.
         result = GetSafeAttrString(ref attributes, "bridgedState", "0,0,0");
     }
     catch (XmlException e)
     {
     }

     return result;

 }

 /// <summary>
 /// Loads an amplifier from configuration text: picks a template for null input, falls back to
 /// defaultConfigurationXml when the text is not well-formed, then sets name, version, model flags
 /// and channels. Returns true when loading completes, including after a fallback, and false when
 /// any later step throws; those failures are reported via StatusMessage.
 /// </summary>
 public bool configureAmplifierFromConfiguration(Amplifier Amp, string name, string configuration)
 {
     // Preset to true, so both the normal path and the fallback path return true unless an
     // exception escapes to the outer catches.
     bool result = true; // true for errors to load defaults

     try
     {
         // no configuration? load the default
         
         if (configuration == null)
         {
             // This choice uses Is8ChannelAmp as it stands before the call; the flag is
             // recalculated from the model further down, after the template is already chosen.
             if (Amp.Is8ChannelAmp)
             {
                 configuration = defaultConfigurationXml8Channel;
             }
             else
             {
                 configuration = defaultConfigurationXml;
             }
         }

         // All reads below go through the shared document, so its previous content is discarded by
         // the Load that follows.
         XmlDocument doc = XmlConfiguration;
         StringReader stringReader = new StringReader(configuration);

         // check for a valid configuration
         try
         {
             // This inner catch only covers well-formedness: a document that parses but lacks
             // expected elements or attributes gets through here and fails later in the outer
             // catches.
             doc.Load(stringReader);
         }
         catch (XmlException e)
         {
             // On malformed input the error is reported and the four-channel default template is
             // loaded in its place, whatever kind of amplifier this is; if even that load threw,
             // the outer XmlException catch would handle it.
             string errorStr = "Failed to read amplifier configuration (error " + e.ToString() + ")";
             NotifyStatusMessage(errorStr);
             configuration = defaultConfigurationXml;
             stringReader = new StringReader(configuration);
             doc.Load(stringReader);
             result = true;
         }

         XmlNamespaceManager nsmgr = new
            XmlNamespaceManager(doc.NameTable);
         nsmgr.AddNamespace("rallarex", "urn:rallarex-configuration");


         XmlElement root = doc.DocumentElement;
         XmlAttributeCollection attributes = root.Attributes;
         // A non-empty name wins; otherwise the root's model attribute is used, which GetAttribute
         // returns as "" when absent rather than null.
         if (string.IsNullOrEmpty(name))
         {
             Amp.Name = root.GetAttribute("model");
         }
         else
         {
             Amp.Name = name;
         }

         // Example: configXmlVersion="2.3" gives Version 2.3, a missing attribute gives 0.0, and a
         // malformed value gives null through GetSafeVersion.
         Amp.ConfigXmlVersion = GetSafeVersion(ref attributes, "configXmlVersion", "0.0");
         Amp.LastUpdate = root.GetAttribute("lastUpdate");

         // Trim lets padded strings such as " TF1002 " match; the comparison is still
         // case-sensitive, and every other model string clears the flag. A null Model throws here
         // and ends in the general catch, returning false.
         if (Amp.Model.Trim() == "TF1002" || Amp.Model.Trim() == "TF1003")
         {
             Amp.Is8ChannelAmp = true;
         }
         else
         {
             Amp.Is8ChannelAmp = false;
         }

         // Missing proMode falls back to "false"; the templates store "False", which bool.TryParse
         // reads the same way.
         Amp.HasProConfig = GetSafeAttrBool(ref attributes, "proMode", "false");

         string strChannels = root.GetAttribute("channels");
        // Must run after Is8ChannelAmp is set, because each AudioChannel is constructed with that
        // flag and the power module lookup depends on the channel it produces.
        createAudioChannelsVer1(ref Amp, ref doc, ref nsmgr);
         // IsValid is set only after channel creation returns; an exception thrown during channel
         // parsing skips this line and the method returns false.
         Amp.IsValid = true;

         // With IsValid just set to true this leaves result unchanged, so the method's return here
         // is the value preset at the top.
         result = !Amp.IsValid ? false : result; // don't clobber already true result (forcing loading of defaults

         return result;
     }
     catch (XmlException e)
     {
         // Reached when an XmlException escapes the inner handling, for example when the fallback
         // template itself fails to load.
         string errorStr = "Failed to read amplifier configuration (error " + e.ToString() + ")";
         NotifyStatusMessage(errorStr);
     }
     catch (Exception e)
     {
         // Catches everything else, such as a missing channelAttrs or status attribute on a
         // channel node, which throws NullReferenceException inside createAudioChannelsVer1.
         string errorStr = "Failed to read amplifier configuration (error " + e.ToString() + ")";
         NotifyStatusMessage(errorStr);
     }

     // Only the two catch blocks reach this point; the normal path returns earlier.
     return false;

 }

       /// <summary>
       /// Builds one AudioChannel per rallarex:channel element and assigns it to the Amp slot named by
       /// its index. Slots with no matching element keep whatever Amp held before.
       /// </summary>
       private void createAudioChannelsVer1(ref Amplifier Amp, ref XmlDocument doc, ref XmlNamespaceManager nsmgr)
       {
           // The rallarex prefix resolves only through nsmgr. These elements are in the
           // urn:rallarex-configuration namespace, so an unprefixed path would match nothing.
           XmlNodeList list = doc.SelectNodes("/rallarex:RALLAREX/rallarex:channel",nsmgr);

           // An empty node list, as from a document with no channel elements, leaves every Amp
           // slot untouched.
           foreach (XmlNode node in list)
           {
               // Missing channelAttrs or status attributes make the indexers below return null,
               // and the .Value access then throws out to configureAmplifierFromConfiguration.
               XmlAttributeCollection attributes = node.Attributes;
               string strAttrs = attributes["channelAttrs"].Value;
               // Example: "1,0,0,10.1.1,...,False," splits into fields ending in an empty string
               // because of the trailing comma. The line break inside the template values is
               // normalized by the XML parser into spaces, so one field carries leading spaces;
               // AudioChannel receives the fields exactly as split.
               string[] channelAttributes = strAttrs.Split(',');

               // Channel.Index comes from the AudioChannel constructor, so the slot a channel
               // lands in follows the parsed data and not the element's position in the document.
               AudioChannel channel = new AudioChannel(channelAttributes, Amp.Is8ChannelAmp);
               channel.Status = attributes["status"].Value;

               // Index values outside 1 to 8 match no case, so such a channel is built and then
               // dropped; a repeated index overwrites the slot, and the last element with that
               // index wins.
               switch (channel.Index)
               {
                   // Channels 1 and 2 pass the speaker's 300 W compressor threshold to
                   // GetSpeakerPowerModule; the power model is attached before the channel is
                   // stored in its slot.
                   case 1:
                        channel.Power = PowerModel.CreatePowerModel(Amp.GetSpeakerPowerModule(channel.Index,
                            channel.Speaker.CompressorThreshold300w, channel.Speaker.IsSub));
                        Amp.Channel1 = channel;
                       break;
                   case 2:
                        channel.Power = PowerModel.CreatePowerModel(Amp.GetSpeakerPowerModule(channel.Index,
                            channel.Speaker.CompressorThreshold300w, channel.Speaker.IsSub));
                        Amp.Channel2 = channel;
                       break;
                   // Channels 3 through 8 pass the 100 W compressor threshold instead of the 300 W
                   // one used for channels 1 and 2.
                   case 3:
                        channel.Power = PowerModel.CreatePowerModel(Amp.GetSpeakerPowerModule(channel.Index,
                            channel.Speaker.CompressorThreshold100w, channel.Speaker.IsSub));
                        Amp.Channel3 = channel;
                       break;
                   case 4:
                        channel.Power = PowerModel.CreatePowerModel(Amp.GetSpeakerPowerModule(channel.Index,
                            channel.Speaker.CompressorThreshold100w, channel.Speaker.IsSub));
                        Amp.Channel4 = channel;
                       break;
                   case 5:
                        channel.Power = PowerModel.CreatePowerModel(Amp.GetSpeakerPowerModule(channel.Index, 
                            channel.Speaker.CompressorThreshold100w, channel.Speaker.IsSub));
                        Amp.Channel5 = channel;
                       break;
                   case 6:
                        channel.Power = PowerModel.CreatePowerModel(Amp.GetSpeakerPowerModule(channel.Index,
                            channel.Speaker.CompressorThreshold100w, channel.Speaker.IsSub));
                        Amp.Channel6 = channel;
                       break;
                   case 7:
                        channel.Power = PowerModel.CreatePowerModel(Amp.GetSpeakerPowerModule(channel.Index,
                            channel.Speaker.CompressorThreshold100w, channel.Speaker.IsSub));
                        Amp.Channel7 = channel;
                       break;
                   case 8:
                        channel.Power = PowerModel.CreatePowerModel(Amp.GetSpeakerPowerModule(channel.Index,
                            channel.Speaker.CompressorThreshold100w, channel.Speaker.IsSub));
                        Amp.Channel8 = channel;
                       break;                    
               }
           }

       }

/// <summary>
/// update the xml with the amplifier data
/// </summary>
/// <param name="Amp"></param>
/// <param name="Configuration"></param>
/// <returns></returns>
 public bool updateConfiguration(Amplifier Amp, ref string Configuration)
 {
     {
         // Everything inside runs against the shared document, so a failure midway leaves it
         // partly updated while Configuration stays as the caller passed it.
         try
         {
             //always read the default configuration as basis for this file.
             resetToDefaultConfig();

             // root node attributes
             XmlElement root = XmlConfiguration.DocumentElement;
             // Writes the class's CurrentConfigXmlVersion, so saved files carry "2.3" unless that
             // field is changed.
             root.SetAttribute("configXmlVersion", CurrentConfigXmlVersion);
             // The model attribute receives Amp.Name, which configureAmplifierFromConfiguration in
             // turn fills from model when no name is given, so the name round-trips through this
             // attribute.
             root.SetAttribute("model", Amp.Name);
             root.SetAttribute("firmwareVersion", Amp.Version);
             root.SetAttribute("lastUpdate", Amp.LastUpdate);
             // The channel count is written as "8" whatever the amplifier type; the template's own
             // value of "4" is overwritten.
             root.SetAttribute("channels", "8");
             root.SetAttribute("IsWizard", "false");
             root.SetAttribute("newAmp", "false");
             root.SetAttribute("isSoundtools", "true");
             // bool.ToString produces "True" or "False", which GetSafeAttrBool parses back when
             // the file is loaded.
             root.SetAttribute("proMode", App.IsPro.ToString()); // attribute for RENNEDOR/PRO configuration

             // channel nodes attributes
             XmlNamespaceManager nsmgr = new
                             XmlNamespaceManager(XmlConfiguration.NameTable);
             nsmgr.AddNamespace("rallarex", "urn:rallarex-configuration");

             // Without the namespace manager the rallarex prefix cannot be resolved in the XPath
             // and would raise an exception rather than match.
             XmlNodeList list = XmlConfiguration.SelectNodes("/rallarex:RALLAREX/rallarex:channel", nsmgr);

             // i is the element's position in the template, not a parsed channel index: the first
             // channel element takes Channel1, the second Channel2, and so on.
             int i = 0;
             foreach (XmlNode node in list)
             {
                 XmlAttributeCollection attributes = node.Attributes;
                 AudioChannel ch = null;
                 // The default template has exactly eight channel elements, so cases 0 to 7 cover
                 // all of them; positions beyond 7 would leave ch null and be skipped.
                 switch (i)
                 {
                     case 0:
                         ch = Amp.Channel1;
                         break;
                     case 1:
                         ch = Amp.Channel2;
                         break;
                     case 2:
                         ch = Amp.Channel3;
                         break;
                     case 3:
                         ch = Amp.Channel4;
                         break;
                     case 4:
                         ch = Amp.Channel5;
                         break;
                     case 5:
                         ch = Amp.Channel6;
                         break;
                     case 6:
                         ch = Amp.Channel7;
                         break;
                     case 7:
                         ch = Amp.Channel8;
                         break;
                 }
                 // A null slot leaves that element's template attributes, including status "N/A",
                 // unchanged in the output.
                 if (ch != null)
                 {
                     // The channel serializes itself; the attribute is overwritten in place, so
                     // the element keeps its position and namespace.
                     attributes["channelAttrs"].Value = ch.GetConfigString();
                     // Status changes on the AudioChannel object itself, not only in the XML, so a
                     // modified channel reads "Programmed" afterwards too.
                     if (ch.IsModified)
                     {
                         ch.Status = "Programmed";
                     }                     
                     // Written after the possible status change, so the file records "Programmed"
                     // for every modified channel.
                     attributes["status"].Value = ch.Status;
                 }
                 // Incremented on every element, including skipped ones, to keep the
                 // position-to-slot mapping aligned.
                 i++;
             }

             // set the new config version of the xml 
             Amp.ConfigXmlVersion = new Version(CurrentConfigXmlVersion);

             // update the current configuration
             System.Text.StringBuilder sb = new System.Text.StringBuilder();
             // Same serialization as AddPropertyToConfig: the writer fills sb, and Flush must come
             // before sb.ToString so nothing stays buffered.
             XmlWriter xmlWriter = XmlWriter.Create(sb);
             XmlConfiguration.WriteTo(xmlWriter);
             xmlWriter.Flush();

             // Configuration is replaced only on success; the catch paths leave the caller's
             // string as it was.
             Configuration = sb.ToString();

             // By this point Amp.ConfigXmlVersion already holds the new version, even though the
             // caller still has to store the returned text.
             return true;
         }
         catch (XmlException e)
         {
             // Reports XML failures through StatusMessage and falls through to return false.
             string errorStr = "Failed to update amplifier configuration (error " + e.ToString() + ")";
             NotifyStatusMessage(errorStr);
         }
         catch (Exception e)
         {
             // Catches all other failures, such as an invalid CurrentConfigXmlVersion in new
             // Version or a missing attribute on a template channel element.
             string errorStr = "Failed to update amplifier configuration (error " + e.ToString() + ")";
             NotifyStatusMessage(errorStr);
         }
         // Reached only through the two catch blocks; both leave Configuration unchanged.
         return false;
     }
 }

  /// <summary>
  /// Carries only root attributes and no channel elements, so loading it through
  /// configureAmplifierFromConfiguration sets the root-derived fields but assigns no channels, and
  /// every slot keeps its previous value.
  /// </summary>
  public static string defaultFactoryWizardConfigurationXml =
      "<?xml version=\"1.0\" encoding=\"utf-8\"?>\r\n" +
      "<!-- Contoso Acoustics Configuration Schema -->" +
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
         // create a default factory configuration to use before we get a config back from a newly shipped amp...
      public static string defaultFactoryConfigurationXml =
           "<?xml version=\"1.0\" encoding=\"utf-8\"?>\r\n" +
          "<!-- Contoso Acoustics Configuration Schema -->" +
          "<rallarex:RALLAREX xmlns:rallarex=\"urn:rallarex-configuration\" \r\n" +
          "xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" \r\n" +
          "xsi:schemaLocation=\"RennedorConfiguration.xsd\" \r\n" +
          "\tmodel=\"RALLAREX-3316\" \r\n" +
          "\tlastUpdate=\"2020-02-04\"\r\n" +
           "    configXmlVersion=\"2.3\"\r\n" +
           "    isWizard=\"False\"\r\n" +
           "    proMode=\"False\"\r\n" +
          "    newAmp=\"True\"\r\n" +
          "\tchannels=\"8\">\r\n" +

          "  <rallarex:channel\r\n" +
          "\tchannelAttrs=\"1,0,0,10.1.1,124.1.0,False,53.1.1,0,100,1,0,False,0,100,1,0,False,53.1.1,0,100,1,0,False,\r\n" +
          "                   0,100,1,0,False,53.1.1,0,100,1,0,False,0,100,1,0,False,53.1.1,0,100,1,0,False,0,100,1,0,False,\"\r\n" +
          "\tstatus=\"N/A\" />\r\n" +
          "  <rallarex:channel \r\n" +
          "\tchannelAttrs=\"2,0,0,11.1.1,124.1.0,False,53.1.1,0,100,1,0,False,0,100,1,0,False,53.1.1,0,100,1,0,False,\r\n" +
          "                   0,100,1,0,False,53.1.1,0,100,1,0,False,0,100,1,0,False,53.1.1,0,100,1,0,False,0,100,1,0,False,\"\r\n" +
            "\tstatus=\"N/A\" />\r\n" +
          "  <rallarex:channel\r\n" +
          "\tchannelAttrs=\"3,0,0,14.1.1,124.1.0,False,53.1.1,0,100,1,0,False,0,100,1,0,False,53.1.1,0,100,1,0,False,\r\n" +
          "                   0,100,1,0,False,53.1.1,0,100,1,0,False,0,100,1,0,False,53.1.1,0,100,1,0,False,0,100,1,0,False,\"\r\n" +
            "\tstatus=\"N/A\" />\r\n" +
          "  <rallarex:channel\r\n" +
          "\tchannelAttrs=\"4,0,0,15.1.1,124.1.0,False,53.1.1,0,100,1,0,False,0,100,1,0,False,53.1.1,0,100,1,0,False,\r\n" +
          "                   0,100,1,0,False,53.1.1,0,100,1,0,False,0,100,1,0,False,53.1.1,0,100,1,0,False,0,100,1,0,False,\"\r\n" +
            "\tstatus=\"N/A\" />\r\n" +
          "  <rallarex:channel\r\n" +
          "\tchannelAttrs=\"5,0,0,16.1.1,124.1.0,False,53.1.1,0,100,1,0,False,0,100,1,0,False,53.1.1,0,100,1,0,False,\r\n" +
          "                   0,100,1,0,False,53.1.1,0,100,1,0,False,0,100,1,0,False,53.1.1,0,100,1,0,False,0,100,1,0,False,\"\r\n" +
            "\tstatus=\"N/A\" />\r\n" +
          "  <rallarex:channel \r\n" +
          "\tchannelAttrs=\"6,0,0,17.1.1,124.1.0,False,53.1.1,0,100,1,0,False,0,100,1,0,False,53.1.1,0,100,1,0,False,\r\n" +
          "                   0,100,1,0,False,53.1.1,0,100,1,0,False,0,100,1,0,False,53.1.1,0,100,1,0,False,0,100,1,0,False,\"\r\n" +
            "\tstatus=\"N/A\" />\r\n" +
          "  <rallarex:channel\r\n" +
          "\tchannelAttrs=\"7,0,0,18.1.1,124.1.0,False,53.1.1,0,100,1,0,False,0,100,1,0,False,53.1.1,0,100,1,0,False,\r\n" +
          "                   0,100,1,0,False,53.1.1,0,100,1,0,False,0,100,1,0,False,53.1.1,0,100,1,0,False,0,100,1,0,False,\"\r\n" +
            "\tstatus=\"N/A\" />\r\n" +
          "  <rallarex:channel\r\n" +
          "\tchannelAttrs=\"8,0,0,19.1.1,124.1.0,False,53.1.1,0,100,1,0,False,0,100,1,0,False,53.1.1,0,100,1,0,False,\r\n" +
          "                   0,100,1,0,False,53.1.1,0,100,1,0,False,0,100,1,0,False,53.1.1,0,100,1,0,False,0,100,1,0,False,\"\r\n" +
            "\tstatus=\"N/A\" />\r\n" +
          "</rallarex:RALLAREX>";

      // create a default configuration to use before we get a config back from a newly shipped amp...
      public static string defaultConfigurationXml =
            "<?xml version=\"1.0\" encoding=\"utf-8\"?>\r\n" +
          "<!-- Contoso Acoustics Configuration Schema -->" +
          "<rallarex:RALLAREX xmlns:rallarex=\"urn:rallarex-configuration\" \r\n" +
          "xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" \r\n" +
          "xsi:schemaLocation=\"RennedorConfiguration.xsd\" \r\n" +
          "\tmodel=\"RALLAREX 3316\" \r\n" +
          "\tlastUpdate=\"2013-05-30\"\r\n" +
           "    configXmlVersion=\"2.3\"\r\n" +
            "    proMode=\"False\"\r\n" +
          "\tchannels=\"4\">\r\n" +

          "  <rallarex:channel\r\n" +
          "\tchannelAttrs=\"1,0,0,10.1.1,124.1.0,False,53.1.1,0,100,1,0,False,0,100,1,0,False,53.1.1,0,100,1,0,False,\r\n" +
          "                   0,100,1,0,False,53.1.1,0,100,1,0,False,0,100,1,0,False,53.1.1,0,100,1,0,False,0,100,1,0,False,\"\r\n" +
            "\tstatus=\"N/A\" />\r\n" +
          "  <rallarex:channel \r\n" +
          "\tchannelAttrs=\"2,0,0,2.1.0,124.1.0,False,53.1.1,0,100,1,0,False,0,100,1,0,False,53.1.1,0,100,1,0,False,\r\n" +
          "                   0,100,1,0,False,53.1.1,0,100,1,0,False,0,100,1,0,False,53.1.1,0,100,1,0,False,0,100,1,0,False,\"\r\n" +
            "\tstatus=\"N/A\" />\r\n" +
          "  <rallarex:channel\r\n" +
          "\tchannelAttrs=\"3,0,0,3.1.0,124.1.0,False,53.1.1,0,100,1,0,False,0,100,1,0,False,53.1.1,0,100,1,0,False,\r\n" +
          "                   0,100,1,0,False,53.1.1,0,100,1,0,False,0,100,1,0,False,53.1.1,0,100,1,0,False,0,100,1,0,False,\"\r\n" +
            "\tstatus=\"N/A\" />\r\n" +
          "  <rallarex:channel\r\n" +
          "\tchannelAttrs=\"4,0,0,4.1.0,124.1.0,False,53.1.1,0,100,1,0,False,0,100,1,0,False,53.1.1,0,100,1,0,False,\r\n" +
          "                   0,100,1,0,False,53.1.1,0,100,1,0,False,0,100,1,0,False,53.1.1,0,100,1,0,False,0,100,1,0,False,\"\r\n" +
            "\tstatus=\"N/A\" />\r\n" +
          "  <rallarex:channel\r\n" +
          "\tchannelAttrs=\"5,0,0,6.1.0,124.1.0,False,53.1.1,0,100,1,0,False,0,100,1,0,False,53.1.1,0,100,1,0,False,\r\n" +
          "                   0,100,1,0,False,53.1.1,0,100,1,0,False,0,100,1,0,False,53.1.1,0,100,1,0,False,0,100,1,0,False,\"\r\n" +
            "\tstatus=\"N/A\" />\r\n" +
          "  <rallarex:channel \r\n" +
          "\tchannelAttrs=\"6,0,0,7.1.0,124.1.0,False,53.1.1,0,100,1,0,False,0,100,1,0,False,53.1.1,0,100,1,0,False,\r\n" +
          "                   0,100,1,0,False,53.1.1,0,100,1,0,False,0,100,1,0,False,53.1.1,0,100,1,0,False,0,100,1,0,False,\"\r\n" +
            "\tstatus=\"N/A\" />\r\n" +
          "  <rallarex:channel\r\n" +
          "\tchannelAttrs=\"7,0,0,8.1.0,124.1.0,False,53.1.1,0,100,1,0,False,0,100,1,0,False,53.1.1,0,100,1,0,False,\r\n" +
          "                   0,100,1,0,False,53.1.1,0,100,1,0,False,0,100,1,0,False,53.1.1,0,100,1,0,False,0,100,1,0,False,\"\r\n" +
            "\tstatus=\"N/A\" />\r\n" +
          "  <rallarex:channel\r\n" +
          "\tchannelAttrs=\"8,0,0,9.1.0,124.1.0,False,53.1.1,0,100,1,0,False,0,100,1,0,False,53.1.1,0,100,1,0,False,\r\n" +
          "                   0,100,1,0,False,53.1.1,0,100,1,0,False,0,100,1,0,False,53.1.1,0,100,1,0,False,0,100,1,0,False,\"\r\n" +
            "\tstatus=\"N/A\" />\r\n" +
          "</rallarex:RALLAREX>";

      /// <summary>
      /// Same layout as defaultConfigurationXml, including the four-channel root attribute and
      /// eight channel elements, so loading it fills all eight slots through
      /// createAudioChannelsVer1.
      /// </summary>
      public static string defaultTestingConfigurationXml =
            "<?xml version=\"1.0\" encoding=\"utf-8\"?>\r\n" +
          "<!-- Contoso Acoustics Configuration Schema -->" +
          "<rallarex:RALLAREX xmlns:rallarex=\"urn:rallarex-configuration\" \r\n" +
          "xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" \r\n" +
          "xsi:schemaLocation=\"RennedorConfiguration.xsd\" \r\n" +
          "\tmodel=\"RALLAREX 3316\" \r\n" +
          "\tlastUpdate=\"2013-05-30\"\r\n" +
           "    configXmlVersion=\"2.3\"\r\n" +
            "    proMode=\"False\"\r\n" +
          "\tchannels=\"4\">\r\n" +

          "  <rallarex:channel\r\n" +
          "\tchannelAttrs=\"1,0,0,10.1.1,3.1.1,False,53.1.1,0,100,1,0,False,0,100,1,0,False,53.1.1,0,100,1,0,False,\r\n" +
          "                   0,100,1,0,False,53.1.1,0,100,1,0,False,0,100,1,0,False,53.1.1,0,100,1,0,False,0,100,1,0,False,\"\r\n" +
            "\tstatus=\"N/A\" />\r\n" +
          "  <rallarex:channel \r\n" +
          "\tchannelAttrs=\"2,0,0,2.1.0,3.1.1,False,53.1.1,0,100,1,0,False,0,100,1,0,False,53.1.1,0,100,1,0,False,\r\n" +
          "                   0,100,1,0,False,53.1.1,0,100,1,0,False,0,100,1,0,False,53.1.1,0,100,1,0,False,0,100,1,0,False,\"\r\n" +
            "\tstatus=\"N/A\" />\r\n" +
          "  <rallarex:channel\r\n" +
          "\tchannelAttrs=\"3,0,0,3.1.0,3.1.1,False,53.1.1,0,100,1,0,False,0,100,1,0,False,53.1.1,0,100,1,0,False,\r\n" +
          "                   0,100,1,0,False,53.1.1,0,100,1,0,False,0,100,1,0,False,53.1.1,0,100,1,0,False,0,100,1,0,False,\"\r\n" +
            "\tstatus=\"N/A\" />\r\n" +
          "  <rallarex:channel\r\n" +
          "\tchannelAttrs=\"4,0,0,4.1.0,3.1.1,False,53.1.1,0,100,1,0,False,0,100,1,0,False,53.1.1,0,100,1,0,False,\r\n" +
          "                   0,100,1,0,False,53.1.1,0,100,1,0,False,0,100,1,0,False,53.1.1,0,100,1,0,False,0,100,1,0,False,\"\r\n" +
            "\tstatus=\"N/A\" />\r\n" +
          "  <rallarex:channel\r\n" +
          "\tchannelAttrs=\"5,0,0,6.1.0,3.1.1,False,53.1.1,0,100,1,0,False,0,100,1,0,False,53.1.1,0,100,1,0,False,\r\n" +
          "                   0,100,1,0,False,53.1.1,0,100,1,0,False,0,100,1,0,False,53.1.1,0,100,1,0,False,0,100,1,0,False,\"\r\n" +
            "\tstatus=\"N/A\" />\r\n" +
          "  <rallarex:channel \r\n" +
          "\tchannelAttrs=\"6,0,0,7.1.0,3.1.1,False,53.1.1,0,100,1,0,False,0,100,1,0,False,53.1.1,0,100,1,0,False,\r\n" +
          "                   0,100,1,0,False,53.1.1,0,100,1,0,False,0,100,1,0,False,53.1.1,0,100,1,0,False,0,100,1,0,False,\"\r\n" +
            "\tstatus=\"N/A\" />\r\n" +
          "  <rallarex:channel\r\n" +
          "\tchannelAttrs=\"7,0,0,8.1.0,3.1.1,False,53.1.1,0,100,1,0,False,0,100,1,0,False,53.1.1,0,100,1,0,False,\r\n" +
          "                   0,100,1,0,False,53.1.1,0,100,1,0,False,0,100,1,0,False,53.1.1,0,100,1,0,False,0,100,1,0,False,\"\r\n" +
            "\tstatus=\"N/A\" />\r\n" +
          "  <rallarex:channel\r\n" +
          "\tchannelAttrs=\"8,0,0,9.1.0,3.1.1,False,53.1.1,0,100,1,0,False,0,100,1,0,False,53.1.1,0,100,1,0,False,\r\n" +
          "                   0,100,1,0,False,53.1.1,0,100,1,0,False,0,100,1,0,False,53.1.1,0,100,1,0,False,0,100,1,0,False,\"\r\n" +
            "\tstatus=\"N/A\" />\r\n" +
          "</rallarex:RALLAREX>";

        // default configuration for 8-channel amplifiers
        public static string defaultConfigurationXml8Channel =
            "<?xml version=\"1.0\" encoding=\"utf-8\"?>\r\n" +
          "<!-- Contoso Acoustics Configuration Schema -->" +
          "<rallarex:RALLAREX xmlns:rallarex=\"urn:rallarex-configuration\" \r\n" +
          "xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" \r\n" +
          "xsi:schemaLocation=\"RennedorConfiguration.xsd\" \r\n" +
          "\tmodel=\"RALLAREX-3316\" \r\n" +
          "\tlastUpdate=\"2020-02-04\"\r\n" +
           "    configXmlVersion=\"2.3\"\r\n" +
            "    proMode=\"False\"\r\n" +
          "\tchannels=\"8\">\r\n" +

          "  <rallarex:channel\r\n" +
          "\tchannelAttrs=\"1,0,0,10.1.1,124.1.0,False,53.1.1,0,100,1,0,False,0,100,1,0,False,53.1.1,0,100,1,0,False,\r\n" +
          "                   0,100,1,0,False,53.1.1,0,100,1,0,False,0,100,1,0,False,53.1.1,0,100,1,0,False,0,100,1,0,False,\"\r\n" +
            "\tstatus=\"N/A\" />\r\n" +
          "  <rallarex:channel \r\n" +
          "\tchannelAttrs=\"2,0,0,11.1.1,124.1.0,False,53.1.1,0,100,1,0,False,0,100,1,0,False,53.1.1,0,100,1,0,False,\r\n" +
          "                   0,100,1,0,False,53.1.1,0,100,1,0,False,0,100,1,0,False,53.1.1,0,100,1,0,False,0,100,1,0,False,\"\r\n" +
            "\tstatus=\"N/A\" />\r\n" +
          "  <rallarex:channel\r\n" +
          "\tchannelAttrs=\"3,0,0,14.1.1,124.1.0,False,53.1.1,0,100,1,0,False,0,100,1,0,False,53.1.1,0,100,1,0,False,\r\n" +
          "                   0,100,1,0,False,53.1.1,0,100,1,0,False,0,100,1,0,False,53.1.1,0,100,1,0,False,0,100,1,0,False,\"\r\n" +
            "\tstatus=\"N/A\" />\r\n" +
          "  <rallarex:channel\r\n" +
          "\tchannelAttrs=\"4,0,0,15.1.1,124.1.0,False,53.1.1,0,100,1,0,False,0,100,1,0,False,53.1.1,0,100,1,0,False,\r\n" +
          "                   0,100,1,0,False,53.1.1,0,100,1,0,False,0,100,1,0,False,53.1.1,0,100,1,0,False,0,100,1,0,False,\"\r\n" +
            "\tstatus=\"N/A\" />\r\n" +
          "  <rallarex:channel\r\n" +
          "\tchannelAttrs=\"5,0,0,16.1.1,124.1.0,False,53.1.1,0,100,1,0,False,0,100,1,0,False,53.1.1,0,100,1,0,False,\r\n" +
          "                   0,100,1,0,False,53.1.1,0,100,1,0,False,0,100,1,0,False,53.1.1,0,100,1,0,False,0,100,1,0,False,\"\r\n" +
            "\tstatus=\"N/A\" />\r\n" +
          "  <rallarex:channel \r\n" +
          "\tchannelAttrs=\"6,0,0,17.1.1,124.1.0,False,53.1.1,0,100,1,0,False,0,100,1,0,False,53.1.1,0,100,1,0,False,\r\n" +
          "                   0,100,1,0,False,53.1.1,0,100,1,0,False,0,100,1,0,False,53.1.1,0,100,1,0,False,0,100,1,0,False,\"\r\n" +
            "\tstatus=\"N/A\" />\r\n" +
          "  <rallarex:channel\r\n" +
          "\tchannelAttrs=\"7,0,0,18.1.1,124.1.0,False,53.1.1,0,100,1,0,False,0,100,1,0,False,53.1.1,0,100,1,0,False,\r\n" +
          "                   0,100,1,0,False,53.1.1,0,100,1,0,False,0,100,1,0,False,53.1.1,0,100,1,0,False,0,100,1,0,False,\"\r\n" +
            "\tstatus=\"N/A\" />\r\n" +
          "  <rallarex:channel\r\n" +
          "\tchannelAttrs=\"8,0,0,19.1.1,124.1.0,False,53.1.1,0,100,1,0,False,0,100,1,0,False,53.1.1,0,100,1,0,False,\r\n" +
          "                   0,100,1,0,False,53.1.1,0,100,1,0,False,0,100,1,0,False,53.1.1,0,100,1,0,False,0,100,1,0,False,\"\r\n" +
            "\tstatus=\"N/A\" />\r\n" +
          "</rallarex:RALLAREX>";

        // create a default configuration to use before we get a config back from our new amp...
        public static string defaultConfiguration =
            "<?xml version=\"1.0\" encoding=\"utf-8\"?>\r\n" +
          "<!-- Contoso Acoustics Configuration Schema -->" +
          "<rallarex:RALLAREX xmlns:rallarex=\"urn:rallarex-configuration\" \r\n" +
          "xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" \r\n" +
          "xsi:schemaLocation=\"RennedorConfiguration.xsd\" \r\n" +
          "\tmodel=\"RALLAREX 3316\" \r\n" +
          "\tlastUpdate=\"2009-08-08\"\r\n" +
          "\tchannels=\"4\">\r\n" +

          "  <rallarex:channel\r\n" +
          "\tchannel=\"1\"\r\n" +
            "\tgain=\"0\"\r\n" +
            "    delay=\"0\"\r\n" +
            "\tsource = \"Channel 1\"\r\n" +
          "\tspeakerProgram=\"None\" \r\n" +
          "\tcompensation=\"None\" \r\n" +
            "    compensationInstaller1=\"None\" \r\n" +
            "    customEQ1Boost1=\"0\"\r\n" +
            "    customEQ1Bypass1=\"0\"\r\n" +
            "    customEQ1Frequency1=\"100\"\r\n" +
            "    customEQ1Q1=\"1\"\r\n" +
            "    customEQ1FilterType1=\"0\"\r\n" +
            "    customEQ2Boost1=\"0\"\r\n" +
            "    customEQ2Bypass1=\"0\"\r\n" +
            "    customEQ2Frequency1=\"100\"\r\n" +
            "    customEQ2Q1=\"1\"\r\n" +
            "    customEQ2FilterType1=\"0\"\r\n" +
            "    compensationInstaller2=\"None\"\r\n" +
            "    customEQ1Boost2=\"0\"\r\n" +
            "    customEQ1Bypass2=\"0\"\r\n" +
            "    customEQ1Frequency2=\"100\"\r\n" +
            "    customEQ1Q2=\"1\"\r\n" +
            "    customEQ1FilterType2=\"0\"\r\n" +
            "    customEQ2Boost2=\"0\"\r\n" +
            "    customEQ2Bypass2=\"0\"\r\n" +
            "    customEQ2Frequency2=\"100\"\r\n" +
            "    customEQ2Q2=\"1\"\r\n" +
            "    customEQ2FilterType2=\"0\"\r\n" +
            "    compensationInstaller3=\"None\"\r\n" +
            "    customEQ1Boost3=\"0\"\r\n" +
            "    customEQ1Bypass3=\"0\"\r\n" +
            "    customEQ1Frequency3=\"100\"\r\n" +
            "    customEQ1Q3=\"0\"\r\n" +
            "    customEQ1FilterType3=\"0\"\r\n" +
            "    customEQ2Boost3=\"0\"\r\n" +
            "    customEQ2Bypass3=\"0\"\r\n" +
            "    customEQ2Frequency3=\"100\"\r\n" +
            "    customEQ2Q3=\"1\"\r\n" +
            "    customEQ2FilterType3=\"0\"\r\n" +
            "\tmute=\"0\"\r\n" +
            "    status=\"N/A\" />\r\n" +
          "  <rallarex:channel \r\n" +
            "\tchannel=\"2\"\r\n" +
            "\tgain=\"0\"\r\n" +
            "    delay=\"0\"\r\n" +
            "\tsource = \"Channel 2\"\r\n" +
          "\tspeakerProgram=\"None\"\r\n" +
          "\tcompensation=\"None\" \r\n" +
            "    compensationInstaller1=\"None\" \r\n" +
            "    customEQ1Boost1=\"0\"\r\n" +
            "    customEQ1Bypass1=\"0\"\r\n" +
            "    customEQ1Frequency1=\"100\"\r\n" +
            "    customEQ1Q1=\"1\"\r\n" +
            "    customEQ1FilterType1=\"0\"\r\n" +
            "    customEQ2Boost1=\"0\"\r\n" +
            "    customEQ2Bypass1=\"0\"\r\n" +
            "    customEQ2Frequency1=\"100\"\r\n" +
            "    customEQ2Q1=\"1\"\r\n" +
            "    customEQ2FilterType1=\"0\"\r\n" +
            "    compensationInstaller2=\"None\"\r\n" +
            "    customEQ1Boost2=\"0\"\r\n" +
            "    customEQ1Bypass2=\"0\"\r\n" +
            "    customEQ1Frequency2=\"100\"\r\n" +
            "    customEQ1Q2=\"1\"\r\n" +
            "    customEQ1FilterType2=\"0\"\r\n" +
            "    customEQ2Boost2=\"0\"\r\n" +
            "    customEQ2Bypass2=\"0\"\r\n" +
            "    customEQ2Frequency2=\"100\"\r\n" +
            "    customEQ2Q2=\"1\"\r\n" +
            "    customEQ2FilterType2=\"0\"\r\n" +
            "    compensationInstaller3=\"None\"\r\n" +
            "    customEQ1Boost3=\"0\"\r\n" +
            "    customEQ1Bypass3=\"0\"\r\n" +
            "    customEQ1Frequency3=\"100\"\r\n" +
            "    customEQ1Q3=\"0\"\r\n" +
            "    customEQ1FilterType3=\"0\"\r\n" +
            "    customEQ2Boost3=\"0\"\r\n" +
            "    customEQ2Bypass3=\"0\"\r\n" +
            "    customEQ2Frequency3=\"100\"\r\n" +
            "    customEQ2Q3=\"1\"\r\n" +
            "    customEQ2FilterType3=\"0\"\r\n" +
            "    mute=\"0\"\r\n" +
            "\tstatus=\"N/A\" />\r\n" +
          "  <rallarex:channel\r\n" +
            "\tchannel=\"3\"\r\n" +
            "\tgain=\"0\"\r\n" +
            "    delay=\"0\"\r\n" +
            "\tsource = \"Channel 3\"\r\n" +
          "\tspeakerProgram=\"None\" \r\n" +
          "\tcompensation=\"None\" \r\n" +
            "    compensationInstaller1=\"None\" \r\n" +
            "    customEQ1Boost1=\"0\"\r\n" +
            "    customEQ1Bypass1=\"0\"\r\n" +
            "    customEQ1Frequency1=\"100\"\r\n" +
            "    customEQ1Q1=\"1\"\r\n" +
            "    customEQ1FilterType1=\"0\"\r\n" +
            "    customEQ2Boost1=\"0\"\r\n" +
            "    customEQ2Bypass1=\"0\"\r\n" +
            "    customEQ2Frequency1=\"100\"\r\n" +
            "    customEQ2Q1=\"1\"\r\n" +
            "    customEQ2FilterType1=\"0\"\r\n" +
            "    compensationInstaller2=\"None\"\r\n" +
            "    customEQ1Boost2=\"0\"\r\n" +
            "    customEQ1Bypass2=\"0\"\r\n" +
            "    customEQ1Frequency2=\"100\"\r\n" +
            "    customEQ1Q2=\"1\"\r\n" +
            "    customEQ1FilterType2=\"0\"\r\n" +
            "    customEQ2Boost2=\"0\"\r\n" +
            "    customEQ2Bypass2=\"0\"\r\n" +
            "    customEQ2Frequency2=\"100\"\r\n" +
            "    customEQ2Q2=\"1\"\r\n" +
            "    customEQ2FilterType2=\"0\"\r\n" +
            "    compensationInstaller3=\"None\"\r\n" +
            "    customEQ1Boost3=\"0\"\r\n" +
            "    customEQ1Bypass3=\"0\"\r\n" +
            "    customEQ1Frequency3=\"100\"\r\n" +
            "    customEQ1Q3=\"0\"\r\n" +
            "    customEQ1FilterType3=\"0\"\r\n" +
            "    customEQ2Boost3=\"0\"\r\n" +
            "    customEQ2Bypass3=\"0\"\r\n" +
            "    customEQ2Frequency3=\"100\"\r\n" +
            "    customEQ2Q3=\"1\"\r\n" +
            "    customEQ2FilterType3=\"0\"\r\n" +
            "    mute=\"0\"\r\n" +
            "\tstatus=\"N/A\" />\r\n" +
          "  <rallarex:channel\r\n" +
            "\tchannel=\"4\"\r\n" +
            "\tgain=\"0\"\r\n" +
            "    delay=\"0\"\r\n" +
            "\tsource = \"Channel 4\"\r\n" +
          "\tspeakerProgram=\"None\" \r\n" +
          "\tcompensation=\"None\" \r\n" +
            "    compensationInstaller1=\"None\" \r\n" +
            "    customEQ1Boost1=\"0\"\r\n" +
            "    customEQ1Bypass1=\"0\"\r\n" +
            "    customEQ1Frequency1=\"100\"\r\n" +
            "    customEQ1Q1=\"1\"\r\n" +
            "    customEQ1FilterType1=\"0\"\r\n" +
            "    customEQ2Boost1=\"0\"\r\n" +
            "    customEQ2Bypass1=\"0\"\r\n" +
            "    customEQ2Frequency1=\"100\"\r\n" +
            "    customEQ2Q1=\"1\"\r\n" +
            "    customEQ2FilterType1=\"0\"\r\n" +
            "    compensationInstaller2=\"None\"\r\n" +
            "    customEQ1Boost2=\"0\"\r\n" +
            "    customEQ1Bypass2=\"0\"\r\n" +
            "    customEQ1Frequency2=\"100\"\r\n" +
            "    customEQ1Q2=\"1\"\r\n" +
            "    customEQ1FilterType2=\"0\"\r\n" +
            "    customEQ2Boost2=\"0\"\r\n" +
            "    customEQ2Bypass2=\"0\"\r\n" +
            "    customEQ2Frequency2=\"100\"\r\n" +
            "    customEQ2Q2=\"1\"\r\n" +
            "    customEQ2FilterType2=\"0\"\r\n" +
            "    compensationInstaller3=\"None\"\r\n" +
            "    customEQ1Boost3=\"0\"\r\n" +
            "    customEQ1Bypass3=\"0\"\r\n" +
            "    customEQ1Frequency3=\"100\"\r\n" +
            "    customEQ1Q3=\"0\"\r\n" +
            "    customEQ1FilterType3=\"0\"\r\n" +
            "    customEQ2Boost3=\"0\"\r\n" +
            "    customEQ2Bypass3=\"0\"\r\n" +
            "    customEQ2Frequency3=\"100\"\r\n" +
            "    customEQ2Q3=\"1\"\r\n" +
            "    customEQ2FilterType3=\"0\"\r\n" +
            "    mute=\"0\" \r\n" +
            "\tstatus=\"N/A\" />\r\n" +
          "</rallarex:RALLAREX>";

        #endregion
    }
}
