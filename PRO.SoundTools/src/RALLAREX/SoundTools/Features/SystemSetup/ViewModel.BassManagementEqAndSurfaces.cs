/*
 * Builds bass-management crossover EQ, subwoofer routing, room-surface compensation and compressor
 * settings, and collects them as DSP register values keyed by 16-bit address. Most builders come
 * in pairs: one fills a map of hex strings and the other a map of converted bytes. Every builder
 * adds with TryAdd, so the first value stored for an address is the one kept. Bass-management EQ
 * comes from a stock library entry unless the speaker's crossover frequency differs from 80 Hz; in
 * that case a custom entry is rewritten with new Butterworth coefficients. Surface compensation is
 * assembled per channel from wall and corner distances, compacted, and sent to the device as a
 * group of register-write tasks in a modal progress window. Compressor settings are merged into a
 * parameter RAM object.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using RALLAREX.SoundTools.Design.UserControls;
using RALLAREX.SoundTools.Model;
using RALBEVAN.Devices;
using RALBEVAN.Events;
using RALBEVAN.Framework;
using RALBEVAN.RENNEDOR.Library_Objects;
using RALBEVAN.RENNEDOR.Library_Objects.BaseObjects;
using RALBEVAN.RENNEDOR.Library_Objects.LibraryEntriesRALLAREX;
using LibraryEntriesRALLAREX = RALBEVAN.RENNEDOR.Library_Objects.LibraryEntriesRALLAREX;

namespace RALLAREX.SoundTools.Features.SystemSetup
{
    public partial class ViewModel
    {
        /// <summary>
        /// Recomputes both halves of a bass-management EQ entry for a new crossover frequency,
        /// overwriting its data values in place. The low-pass and high-pass filters share one
        /// sample rate and one cutoff, so with newFreq 100 both halves split at 100 Hz.
        /// </summary>
        private void updateToNewFreq( ref LibraryEntriesRALLAREX.BassManagementEQ eqCustom, int newFreq)
        {
            // Both filters are designed at a 96000 Hz sample rate with cutoff newFreq, and zero is
            // passed as the third argument to each.
            var lowPassFilter = RALBEVAN.Dsp.BiQuadFilter.ButterworthLowPassFilter(96000f, newFreq, 0f);
            var highPassFilter = RALBEVAN.Dsp.BiQuadFilter.ButterworthHighPassFilter(96000f, newFreq, 0f);

            // Each slot gets a coefficient cast to float, turned into hex text by DataManager,
            // with a trailing comma appended. Within each group of five slots the order is b2, b1,
            // b0, a2, a1; a0 is never written.
            eqCustom.BassManagementEQLow.SetDataValue(0, DataManager.ConvertFloatToHex((float)lowPassFilter.b2) + ",");
            eqCustom.BassManagementEQLow.SetDataValue(1, DataManager.ConvertFloatToHex((float)lowPassFilter.b1) + ",");
            eqCustom.BassManagementEQLow.SetDataValue(2, DataManager.ConvertFloatToHex((float)lowPassFilter.b0) + ",");
            eqCustom.BassManagementEQLow.SetDataValue(3, DataManager.ConvertFloatToHex((float)lowPassFilter.a2) + ",");
            eqCustom.BassManagementEQLow.SetDataValue(4, DataManager.ConvertFloatToHex((float)lowPassFilter.a1) + ",");
            // Slots 5 to 9 receive the same five low-pass coefficients, in the same order, as
            // slots 0 to 4.
            eqCustom.BassManagementEQLow.SetDataValue(5, DataManager.ConvertFloatToHex((float)lowPassFilter.b2) + ",");
            eqCustom.BassManagementEQLow.SetDataValue(6, DataManager.ConvertFloatToHex((float)lowPassFilter.b1) + ",");
            eqCustom.BassManagementEQLow.SetDataValue(7, DataManager.ConvertFloatToHex((float)lowPassFilter.b0) + ",");
            eqCustom.BassManagementEQLow.SetDataValue(8, DataManager.ConvertFloatToHex((float)lowPassFilter.a2) + ",");
            eqCustom.BassManagementEQLow.SetDataValue(9, DataManager.ConvertFloatToHex((float)lowPassFilter.a1) + ",");

            // The high-pass half uses the same ten-slot layout, so the two halves stay aligned
            // slot for slot.
            eqCustom.BassManagementEQHigh.SetDataValue(0, DataManager.ConvertFloatToHex((float)highPassFilter.b2) + ",");
            eqCustom.BassManagementEQHigh.SetDataValue(1, DataManager.ConvertFloatToHex((float)highPassFilter.b1) + ",");
            eqCustom.BassManagementEQHigh.SetDataValue(2, DataManager.ConvertFloatToHex((float)highPassFilter.b0) + ",");
            eqCustom.BassManagementEQHigh.SetDataValue(3, DataManager.ConvertFloatToHex((float)highPassFilter.a2) + ",");
            eqCustom.BassManagementEQHigh.SetDataValue(4, DataManager.ConvertFloatToHex((float)highPassFilter.a1) + ",");
            eqCustom.BassManagementEQHigh.SetDataValue(5, DataManager.ConvertFloatToHex((float)highPassFilter.b2) + ",");
            eqCustom.BassManagementEQHigh.SetDataValue(6, DataManager.ConvertFloatToHex((float)highPassFilter.b1) + ",");
            eqCustom.BassManagementEQHigh.SetDataValue(7, DataManager.ConvertFloatToHex((float)highPassFilter.b0) + ",");
            eqCustom.BassManagementEQHigh.SetDataValue(8, DataManager.ConvertFloatToHex((float)highPassFilter.a2) + ",");
            eqCustom.BassManagementEQHigh.SetDataValue(9, DataManager.ConvertFloatToHex((float)highPassFilter.a1) + ",");
        }
        /// <summary>
        /// Adds a bass-management EQ entry's parameters for one channel to a byte register map.
        /// There is no frequency check and no channel bookkeeping. A channel number of zero or
        /// below adds nothing.
        /// </summary>
        private void AddEQBasseMamagementDisable(ref ConcurrentDictionary<ushort, List<byte>> dspRegisterMap, LibraryEntriesRALLAREX.BassManagementEQ eq, int channelNumber)
        {
        if (channelNumber > 0)
        {
            var values = new string[1];
            var eqParams = eq.GetParameterList(channelNumber);
            foreach(var param in eqParams)
            {
                // The one-element array is reused for every parameter. It only carries the hex
                // text into the converter, and the map stores the list the converter returns.
                values[0] = param.Data;
                // TryAdd leaves an existing entry untouched, so an address already filled by an
                // earlier builder keeps its first value.
                dspRegisterMap.TryAdd((ushort)param.Address,DataManager.ConvertHextoBytes(values));
            }
        }
        }
        /// <summary>
        /// String-map counterpart of the overload above. Each register address maps to a
        /// one-element list holding the parameter's hex text unchanged.
        /// </summary>
        private void AddEQBasseMamagementDisable(ref ConcurrentDictionary<ushort, List<string>> dspRegisterMap, LibraryEntriesRALLAREX.BassManagementEQ eq, int channelNumber)
        {
        if (channelNumber > 0)
        {

            var eqParams = eq.GetParameterList(channelNumber);
            var bytes = new List<string>();
            bytes.Add("");
            foreach(var param in eqParams)
            {
                // A new list is built for every parameter because the map stores the list
                // reference. Reusing one list would make every address share it, and all of them
                // would end up with the last value.
                bytes = new List<string>();
                bytes.Add("");
                bytes[0] = param.Data;
                dspRegisterMap.TryAdd((ushort)param.Address, bytes);
            }
        }
        }
        /// <summary>
        /// Writes bass-management EQ for one channel into a byte register map and marks the channel
        /// as used in channelList. The crossover comes from the speaker model: 80 Hz, or an unset
        /// 0, uses the stock entry eq; any other value rebuilds customEQ at that frequency. For
        /// example, a BassmanageFreq of 120 calls updateToNewFreq with 120 and takes the parameters
        /// from customEQ.
        /// </summary>
        private void AddEQBasseMamagement(ref ConcurrentDictionary<ushort, List<byte>> dspRegisterMap, LibraryEntriesRALLAREX.BassManagementEQ eq, int channelNumber, string speakerModel, LibraryEntriesRALLAREX.BassManagementEQ customEQ, ref Dictionary<int, bool> channelList)
        {
            if (channelNumber > 0)
            {
                // The indexer adds the key if it is missing and overwrites it otherwise, so
                // repeated calls for the same channel just leave it true.
                channelList[channelNumber] = true;

                double defaultFreq = 80.0;

                Speaker speaker = GetSpeakerModel(speakerModel);
                List<BaseParameter> eqParams;
                // This is an exact double comparison: a stored 80.0 matches, while 80.5 falls
                // through to the custom branch.
                if (speaker.BassmanageFreq == defaultFreq || speaker.BassmanageFreq == 0)
                {
                    eqParams = eq.GetParameterList(channelNumber);
                }
                else
                {
                    // The cast truncates, so 120.9 Hz becomes 120 Hz. The coefficients must be
                    // written into customEQ before its parameter list is read on the next line, so
                    // these two steps must stay in this order.
                    updateToNewFreq(ref customEQ, (int)speaker.BassmanageFreq);
                    eqParams = customEQ.GetParameterList(channelNumber);

                }

                // Each parameter's hex text is converted to bytes and added under its address, and
                // the first write for each address wins.
                var values = new string[1];
                foreach (var param in eqParams)
                {
                    values[0] = param.Data;
                    dspRegisterMap.TryAdd((ushort)param.Address, DataManager.ConvertHextoBytes(values));
                }
            }
        }
        /// <summary>
        /// String-map twin of the previous method, with the same frequency selection and channel
        /// bookkeeping. Parameter data is stored as text in a fresh one-element list per address.
        /// </summary>
        private void AddEQBasseMamagement(ref ConcurrentDictionary<ushort, List<string>> dspRegisterMap, LibraryEntriesRALLAREX.BassManagementEQ eq, int channelNumber, string speakerModel, LibraryEntriesRALLAREX.BassManagementEQ customEQ, ref Dictionary<int, bool> channelList)
        {
            if (channelNumber > 0)
            {
                channelList[channelNumber] = true;

                double defaultFreq = 80.0;

                Speaker speaker = GetSpeakerModel(speakerModel);
                List<BaseParameter> eqParams;
                if (speaker.BassmanageFreq == defaultFreq || speaker.BassmanageFreq == 0)
                {
                    eqParams = eq.GetParameterList(channelNumber);
                }
                else
                {
                    updateToNewFreq(ref customEQ, (int)speaker.BassmanageFreq);
                    eqParams = customEQ.GetParameterList(channelNumber);

                }

                var bytes = new List<string>();
                bytes.Add("");
                foreach (var param in eqParams)
                {
                    bytes = new List<string>();
                    bytes.Add("");
                    bytes[0] = param.Data;
                    dspRegisterMap.TryAdd((ushort)param.Address, bytes);
                }
            }
        }

        /// <summary>
        /// Routes a source channel into outputs 1 and/or 2 by writing a gain value to the route
        /// register for each source/output pair (string-map version). The gain comes from the flat
        /// gain library entry, with its DB set from a setting chosen by the on/off state and the
        /// subwoofer count. A source below 1 adds nothing, and an output equal to the source or
        /// numbered other than 1 or 2 is skipped.
        /// </summary>
        private void AddSubRoute(ref ConcurrentDictionary<ushort, List<string>> dspRegisterMap, int channelFrom, int channelOut1, int channelOut2, string speakerModel, string sub1Model, string sub2Model, bool on)
        {
            if (channelFrom < 1)
                return;

            List<string> routeValuesString = null;

            // DB values are parsed from setting strings with double.Parse, which follows the
            // current culture and throws on text it cannot read.
            var gainFlat = GetFlatGain();
            var gainFlat2 = GetFlatGain();
            if (!on)
            {
                // When the route is off, the offBassManagmentRoute level is used whatever the
                // subwoofer count.
                gainFlat.DB = double.Parse(GetSetting("offBassManagmentRoute"));
                routeValuesString = gainFlat.GainObject.Data.ToList();
                gainFlat2.DB = gainFlat.DB;
                gainFlat.GainObject.Data.ToList();
            }
            else if (RallarexSystemChannelLayout.SubCount == 1)
            {
                gainFlat.DB = double.Parse(GetSetting("onBassManagmentRoute1SubDb"));
                // With one subwoofer the level comes from onBassManagmentRoute1SubDb; two and
                // three subwoofers each read their own setting below.
                routeValuesString = gainFlat.GainObject.Data.ToList();
            }
            else if (RallarexSystemChannelLayout.SubCount == 2)
            {
                gainFlat.DB = double.Parse(GetSetting("onBassManagmentRoute2SubDb"));
                routeValuesString = gainFlat.GainObject.Data.ToList();

            }
            else if (RallarexSystemChannelLayout.SubCount == 3)
            {
                gainFlat.DB = double.Parse(GetSetting("onBassManagmentRoute3SubDb"));

            }

            // This assignment runs after every branch, so the map always receives the gain data as
            // it stands once DB is set. For three subwoofers it is the only assignment.
            routeValuesString = gainFlat.GainObject.Data.ToList();
            if (channelFrom > 0)
            {
                // An output is written only when it differs from the source. If channelOut1 and
                // channelOut2 are equal, the second TryAdd hits the same address and is ignored.
                if (channelFrom != channelOut1)
                {
                    if (channelOut1 == 1)
                    {

                        // Every routed address receives the same list instance, routeValuesString.
                        dspRegisterMap.TryAdd((ushort)GetRouteAddress(channelFrom, channelOut1), routeValuesString);
                    }
                    if (channelOut1 == 2)
                        dspRegisterMap.TryAdd((ushort)GetRouteAddress(channelFrom, channelOut1), routeValuesString);
                }

                if (channelFrom != channelOut2)
                {
                    if (channelOut2 == 1)
                        dspRegisterMap.TryAdd((ushort)GetRouteAddress(channelFrom, channelOut2), routeValuesString);
                    if (channelOut2 == 2)
                        dspRegisterMap.TryAdd((ushort)GetRouteAddress(channelFrom, channelOut2), routeValuesString);
                }
            }
        }
        /// <summary>
        /// Loads the flat gain entry from the Gain folder under the library root. It returns the
        /// entry, or null when Deserialize reports failure. The file is read again on each call.
        /// </summary>
        private LibraryEntriesRALLAREX.Gain GetFlatGain()
        {
            var Path = RALBEVAN.RENNEDOR.Library_Objects.Library.RootPath() + @"\Gain\Flat.pml";
            LibraryEntriesRALLAREX.Gain flatRoute = null;
            if (LibraryEntriesRALLAREX.Gain.Deserialize(ref flatRoute, Path))
                return flatRoute;
            return null;
        }
        /// <summary>
        /// Byte-map twin of the string AddSubRoute, with the same gain selection and output rules.
        /// The gain's hex text is converted to bytes for each address written.
        /// </summary>
        private void AddSubRoute(ref ConcurrentDictionary<ushort, List<byte>> dspRegisterMap, int channelFrom, int channelOut1, int channelOut2, string speakerModel, string sub1Model, string sub2Model, bool on)
        {
            if (channelFrom < 1)
                return;

            List<string> routeValuesString = null;
            var gainFlat = GetFlatGain();
            var gainFlat2 = GetFlatGain();
            if (!on)
            {
                gainFlat.DB = double.Parse(GetSetting("offBassManagmentRoute"));
                routeValuesString = (gainFlat.GainObject.Data).ToList();
                gainFlat2.DB = gainFlat.DB;
                gainFlat.GainObject.Data.ToList();
            }
            else if (RallarexSystemChannelLayout.SubCount == 1)
            {
                gainFlat.DB = double.Parse(GetSetting("onBassManagmentRoute1SubDb"));
                routeValuesString = (gainFlat.GainObject.Data).ToList();
            }
            else if (RallarexSystemChannelLayout.SubCount == 2)
            {
                gainFlat.DB = double.Parse(GetSetting("onBassManagmentRoute2SubDb"));
                routeValuesString = (gainFlat.GainObject.Data).ToList();

            }
            else if (RallarexSystemChannelLayout.SubCount == 3)
            {
                gainFlat.DB = double.Parse(GetSetting("onBassManagmentRoute3SubDb"));
                // In this overload each branch assigns routeValuesString itself, so the route data
                // comes from whichever branch ran.
                routeValuesString = (gainFlat.GainObject.Data).ToList();

            }

            if (channelFrom > 0)
            {
                if (channelFrom != channelOut1)
                {
                    // Only outputs 1 and 2 are routed; any other output number passes through
                    // without a write.
                    if (channelOut1 == 1)
                        dspRegisterMap.TryAdd((ushort)GetRouteAddress(channelFrom, channelOut1), DataManager.ConvertHextoBytes(routeValuesString.ToArray()));
                    if (channelOut1 == 2)
                        dspRegisterMap.TryAdd((ushort)GetRouteAddress(channelFrom, channelOut1), DataManager.ConvertHextoBytes(routeValuesString.ToArray()));
                }

                if (channelFrom != channelOut2)
                {
                    if (channelOut2 == 1)
                        dspRegisterMap.TryAdd((ushort)GetRouteAddress(channelFrom, channelOut2), DataManager.ConvertHextoBytes(routeValuesString.ToArray()));
                    if (channelOut2 == 2)
                        dspRegisterMap.TryAdd((ushort)GetRouteAddress(channelFrom, channelOut2), DataManager.ConvertHextoBytes(routeValuesString.ToArray()));
                }
            }
        }
        /// <summary>
        /// Builds the surface-compensation parameter list for all channels from three compensation
        /// files named in settings. Each file is read twice: the part read with 1 is used as wall
        /// compensation and the part read with 2 as corner compensation. Nine placed channels get
        /// wall and corner entries chosen by their distances. Any channel from 1 to 8 not among
        /// them gets the flat pair.
        /// </summary>
        private List<BaseParameter> GetSurfaceCorrectionList()
        {
                // Setting values are trimmed before being joined to the Compensation folder path,
                // so stray spaces in the setting do not end up in the file name.
                var Selection = GetSetting("flatCompensationFile").Trim();
                var FilePath = Library.RootPath() + @"\Compensation\" + Selection;
                var FlatWallCompensation = LibraryEntriesRALLAREX.Compensation.Deserialize(FilePath,1);
                var FlatCornerCompensation = LibraryEntriesRALLAREX.Compensation.Deserialize(FilePath,2);

                Selection = GetSetting("oneFootCompensation").Trim();
                FilePath = Library.RootPath() + @"\Compensation\" + Selection;
                var OneFootWallCompensation = LibraryEntriesRALLAREX.Compensation.Deserialize(FilePath,1);
                var OneFootCornerCompensation = LibraryEntriesRALLAREX.Compensation.Deserialize(FilePath,2);

                Selection = GetSetting("onSurfaceCompensation").Trim();
                FilePath =Library.RootPath() + @"\Compensation\" + Selection;
                var OnSurfaceCompensation = LibraryEntriesRALLAREX.Compensation.Deserialize(FilePath,1);
                var InCornerCompensation = LibraryEntriesRALLAREX.Compensation.Deserialize(FilePath,2);

                List<short> channelProcessedList = new List<short>();
                List<BaseParameter> paramList = new List<BaseParameter>();

                // Each call records its channel in channelProcessedList unless the channel is -1,
                // so the fallback loop below can tell which channels are already covered.
                AddSurfaceCompensation(RallarexSystemChannelLayout.DistanceToRightSpeaker,     RallarexSystemChannelLayout.RightChannelNumber,     ref paramList, ref channelProcessedList, FlatWallCompensation, FlatCornerCompensation, OneFootWallCompensation, OneFootCornerCompensation, OnSurfaceCompensation, InCornerCompensation);
                AddSurfaceCompensation(RallarexSystemChannelLayout.DistanceToLeftSpeaker,      RallarexSystemChannelLayout.LeftChannelNumber,      ref paramList, ref channelProcessedList, FlatWallCompensation, FlatCornerCompensation, OneFootWallCompensation, OneFootCornerCompensation, OnSurfaceCompensation, InCornerCompensation);
                AddSurfaceCompensation(RallarexSystemChannelLayout.DistanceToCenterSpeaker,    RallarexSystemChannelLayout.CenterChannelNumber,    ref paramList, ref channelProcessedList, FlatWallCompensation, FlatCornerCompensation, OneFootWallCompensation, OneFootCornerCompensation, OnSurfaceCompensation, InCornerCompensation);
                AddSurfaceCompensation(RallarexSystemChannelLayout.DistanceToRightTopSpeaker,  RallarexSystemChannelLayout.RightTopChannelNumber, ref paramList, ref channelProcessedList, FlatWallCompensation, FlatCornerCompensation, OneFootWallCompensation, OneFootCornerCompensation, OnSurfaceCompensation, InCornerCompensation);
                AddSurfaceCompensation(RallarexSystemChannelLayout.DistanceToLeftTopSpeaker,   RallarexSystemChannelLayout.LeftTopChannelNumber,  ref paramList, ref channelProcessedList, FlatWallCompensation, FlatCornerCompensation, OneFootWallCompensation, OneFootCornerCompensation, OnSurfaceCompensation, InCornerCompensation);
                AddSurfaceCompensation(RallarexSystemChannelLayout.DistanceToRightSideSpeaker, RallarexSystemChannelLayout.RightSideChannelNumber, ref paramList, ref channelProcessedList, FlatWallCompensation, FlatCornerCompensation, OneFootWallCompensation, OneFootCornerCompensation, OnSurfaceCompensation, InCornerCompensation);
                AddSurfaceCompensation(RallarexSystemChannelLayout.DistanceToLeftSideSpeaker,  RallarexSystemChannelLayout.LeftSideChannelNumber,  ref paramList, ref channelProcessedList, FlatWallCompensation, FlatCornerCompensation, OneFootWallCompensation, OneFootCornerCompensation, OnSurfaceCompensation, InCornerCompensation);
                AddSurfaceCompensation(RallarexSystemChannelLayout.DistanceToRightRearSpeaker, RallarexSystemChannelLayout.RightRearChannelNumber, ref paramList, ref channelProcessedList, FlatWallCompensation, FlatCornerCompensation, OneFootWallCompensation, OneFootCornerCompensation, OnSurfaceCompensation, InCornerCompensation);
                AddSurfaceCompensation(RallarexSystemChannelLayout.DistanceToLeftRearSpeaker,  RallarexSystemChannelLayout.LeftRearChannelNumber,  ref paramList, ref channelProcessedList, FlatWallCompensation, FlatCornerCompensation, OneFootWallCompensation, OneFootCornerCompensation, OnSurfaceCompensation, InCornerCompensation);

                // channels not processed above get flat compensation
                for (short chan = 1; chan < 9; chan++)
                {
                    // For example, if only channels 1, 2 and 3 were placed, channels 4 through 8
                    // each receive the flat wall and flat corner entries.
                    if (!channelProcessedList.Exists(x => x == chan))
                        AddFlatSurfaceCompensation(ref paramList, chan, FlatWallCompensation, FlatCornerCompensation);
                }

            return paramList;
        }
        /// <summary>
        /// Publishes an OperationFailedEvent through the event broker, with a fixed customer-facing
        /// message and this ViewModel as sender.
        /// </summary>
        private void NotifyErrorMessage(string errorMessage)
        {
            RALBEVAN.Events.EventBroker.Publish(new OperationFailedEvent
            {
                FailureMessage =
                    "An error occurred while writing to RALLAREX.  If this error persists, please contact customer support."
            }, this);

        }
        /// <summary>
        /// Sends the surface correction to the device. The list is compacted, each parameter
        /// becomes a WriteRegister packet, and each packet becomes an update task run by
        /// ExecuteWrite inside one task group. The method blocks in a modal progress window owned
        /// by the wizard view until that window closes.
        /// </summary>
        public void WriteSurfaceCorrectionToDsp()
        {

            var taskGroup = new UpdateTaskGroup("Compensation Update");
            // CompactList is applied before writing, so the packets come from its output rather
            // than from every raw entry.
            var List = CompactList(GetSurfaceCorrectionList());
            foreach (var param in List)
            {
                // The hex text is wrapped in a one-element array because the converter takes an
                // array of strings.
                var data = new string[]{param.Data};
                var writeRegisterPacket = CreateWorkPacket(DeviceCommand.WriteRegister, (ushort) param.Address, DataManager.ConvertHextoBytes(data));
                

                // If a write fails, the task reports it through NotifyErrorMessage.
                var task = (new UpdateTask("Update Delay and Level",
                                                "Delay and level write complete.",
                                                writeRegisterPacket,
                                                ExecuteWrite) { OnError = () => NotifyErrorMessage("An error occurred while writing to RALLAREX.  If this error persists, please contact customer support.") });
                taskGroup.Add(task);
            }
            
            var progress = new UpdateTaskGroupProgress(taskGroup);
            var progressView = new ProgressWindow(progress) { Owner = _wizardView };
            progressView.ShowDialog();
        }

        /// <summary>
        /// Adds the flat wall and flat corner parameters for one channel. A channel of -1 adds
        /// nothing.
        /// </summary>
        private  void AddFlatSurfaceCompensation(ref List<BaseParameter> paramList,int channel,LibraryEntriesRALLAREX.Compensation flatWall, LibraryEntriesRALLAREX.Compensation flatCorner)
        {
            if (channel == -1)
                return;

            paramList.AddRange(flatWall.GetParameterList(channel));
            paramList.AddRange(flatCorner.GetParameterList(channel));
        }
        /// <summary>
        /// Chooses wall and corner compensation for one channel from its distances: 0 selects the
        /// on-surface and in-corner entries, 1 the one-foot entries, and 2 the flat entries. Wall
        /// and corner are chosen independently, so a speaker 1 from the wall and 0 from the corner
        /// gets oneFootWall plus inCorner.
        /// </summary>
        private void AddSurfaceCompensation(DistanceToSpeaker distance, int channel, ref List<BaseParameter> paramList, ref List<short> channelProcessedList, LibraryEntriesRALLAREX.Compensation flatWall, LibraryEntriesRALLAREX.Compensation flatCorner, LibraryEntriesRALLAREX.Compensation oneFootWall, LibraryEntriesRALLAREX.Compensation oneFootCorner, LibraryEntriesRALLAREX.Compensation onWall, LibraryEntriesRALLAREX.Compensation inCorner)
        {
            if (channel == -1)
                return;

            // The channel is recorded before the distances are checked. A distance outside 0 to 2
            // therefore adds nothing for that category, and the flat fallback in
            // GetSurfaceCorrectionList will not cover it either.
            channelProcessedList.Add((short)channel);
            if (distance.DistanceToWall == 0)
            {
                paramList.AddRange(onWall.GetParameterList(channel));
            }
            else if (distance.DistanceToWall == 1)
            {
                paramList.AddRange(oneFootWall.GetParameterList(channel));
            }
            else if (distance.DistanceToWall == 2)
            {
                paramList.AddRange(flatWall.GetParameterList(channel));
            }

            if (distance.DistanceToCorner == 0)
            {
                paramList.AddRange(inCorner.GetParameterList(channel));

            }
            else if (distance.DistanceToCorner == 1)
            {
                paramList.AddRange(oneFootCorner.GetParameterList(channel));

            }
            else if (distance.DistanceToCorner == 2)
            {
                paramList.AddRange(flatCorner.GetParameterList(channel));
            }
        }
        /// <summary>
        /// Collects compressor settings for every main and subwoofer channel into a string register
        /// map, then merges them into parameterRam with BaseObject.ReplaceParams. Every
        /// AddCompressor call receives the model list from settings and the power modules for sft6,
        /// hrd6, sft3 and hrd3. The final flag is false for main channels and true for sub
        /// channels.
        /// </summary>
        public void WriteCompressorToFlash(ref BaseParameterRAM parameterRam)
        {
            var rallarexModels = GetSetting("rallarexModelSetting");
            // Split keeps entries exactly as stored, with no trimming, so a space after a comma
            // stays part of the next name.
            string[] rallarexModelArray = rallarexModels.Split(',');
            PowerModule sftSix = GetSpeakerPowerModule("sft6");
            PowerModule hrdSix = GetSpeakerPowerModule("hrd6");
            PowerModule sftThree = GetSpeakerPowerModule("sft3");
            PowerModule hrdThree = GetSpeakerPowerModule("hrd3");

            var compressorRegisterMap = new ConcurrentDictionary<ushort, List<string>>();

            AddCompressor(ref compressorRegisterMap, RallarexSystemChannelLayout.LeftChannelNumber,   RallarexSystemChannelLayout.LeftModel,   rallarexModelArray, sftThree, hrdThree, sftSix, hrdSix, false);
            AddCompressor(ref compressorRegisterMap, RallarexSystemChannelLayout.RightChannelNumber,  RallarexSystemChannelLayout.RightModel,  rallarexModelArray, sftThree, hrdThree, sftSix, hrdSix, false);
            AddCompressor(ref compressorRegisterMap, RallarexSystemChannelLayout.CenterChannelNumber, RallarexSystemChannelLayout.CenterModel, rallarexModelArray, sftThree, hrdThree, sftSix, hrdSix, false);

            // Both side channels use SideModel; the top pair and the rear pair likewise each share
            // one model.
            AddCompressor(ref compressorRegisterMap, RallarexSystemChannelLayout.LeftSideChannelNumber,  RallarexSystemChannelLayout.SideModel,rallarexModelArray, sftThree, hrdThree, sftSix, hrdSix, false);
            AddCompressor(ref compressorRegisterMap, RallarexSystemChannelLayout.RightSideChannelNumber, RallarexSystemChannelLayout.SideModel,rallarexModelArray, sftThree, hrdThree, sftSix, hrdSix, false);

            AddCompressor(ref compressorRegisterMap, RallarexSystemChannelLayout.LeftTopChannelNumber,  RallarexSystemChannelLayout.TopModel,rallarexModelArray, sftThree, hrdThree, sftSix, hrdSix, false);
            AddCompressor(ref compressorRegisterMap, RallarexSystemChannelLayout.RightTopChannelNumber, RallarexSystemChannelLayout.TopModel,rallarexModelArray, sftThree, hrdThree, sftSix, hrdSix, false);

            AddCompressor(ref compressorRegisterMap, RallarexSystemChannelLayout.LeftRearChannelNumber,  RallarexSystemChannelLayout.RearModel,rallarexModelArray, sftThree, hrdThree, sftSix, hrdSix, false);
            AddCompressor(ref compressorRegisterMap, RallarexSystemChannelLayout.RightRearChannelNumber, RallarexSystemChannelLayout.RearModel,rallarexModelArray, sftThree, hrdThree, sftSix, hrdSix, false);

            // A sub output numbered 1 takes Sub1Model, and any other number takes Sub2Model. The
            // same rule applies to each of the four sub outputs.
            if (RallarexSystemChannelLayout.LeftSubChannelNumber == 1)
                AddCompressor(ref compressorRegisterMap, RallarexSystemChannelLayout.LeftSubChannelNumber, RallarexSystemChannelLayout.Sub1Model,rallarexModelArray, sftThree, hrdThree, sftSix, hrdSix, true);
            else
                AddCompressor(ref compressorRegisterMap, RallarexSystemChannelLayout.LeftSubChannelNumber, RallarexSystemChannelLayout.Sub2Model,rallarexModelArray, sftThree, hrdThree, sftSix, hrdSix, true);
            if (RallarexSystemChannelLayout.RightSubChannelNumber == 1)
                AddCompressor(ref compressorRegisterMap, RallarexSystemChannelLayout.RightSubChannelNumber, RallarexSystemChannelLayout.Sub1Model,rallarexModelArray, sftThree, hrdThree, sftSix, hrdSix, true);
            else
                AddCompressor(ref compressorRegisterMap, RallarexSystemChannelLayout.RightSubChannelNumber, RallarexSystemChannelLayout.Sub2Model,rallarexModelArray, sftThree, hrdThree, sftSix, hrdSix, true);
            if (RallarexSystemChannelLayout.CenterSubChannelNumber == 1)
                AddCompressor(ref compressorRegisterMap, RallarexSystemChannelLayout.CenterSubChannelNumber, RallarexSystemChannelLayout.Sub1Model,rallarexModelArray, sftThree, hrdThree, sftSix, hrdSix, true);
            else
                AddCompressor(ref compressorRegisterMap, RallarexSystemChannelLayout.CenterSubChannelNumber, RallarexSystemChannelLayout.Sub2Model,rallarexModelArray, sftThree, hrdThree, sftSix, hrdSix, true);
            if (RallarexSystemChannelLayout.RearSubChannelNumber == 1)
                AddCompressor(ref compressorRegisterMap, RallarexSystemChannelLayout.RearSubChannelNumber, RallarexSystemChannelLayout.Sub1Model,rallarexModelArray, sftThree, hrdThree, sftSix, hrdSix, true);
            else
                AddCompressor(ref compressorRegisterMap, RallarexSystemChannelLayout.RearSubChannelNumber, RallarexSystemChannelLayout.Sub2Model,rallarexModelArray, sftThree, hrdThree, sftSix, hrdSix, true);

            // The whole map is built before this merge, so parameterRam is changed in a single
            // step at the end.
            BaseObject.ReplaceParams(compressorRegisterMap, ref parameterRam);
            
        }
    }
}
