/*
 * Sends the system-setup view model's speaker layout to the RALLAREX device and controls channel
 * muting around that send. Each device exchange follows one pattern: build a RennedorWorkPacket,
 * send it with WriteDeviceAndReadResponse accepting ACK, NACK or CommandFailed, treat an ACK
 * header as success, and decode any other reply's data as ASCII for the error text. ActivateAmp is
 * the main sequence: it derives sub trim offsets, mutes, writes programs, bridge state, bass
 * management, delays, surface correction, compressor and sub gain, then unmutes and rewrites the
 * display, retrying each step once. The private model properties and sub helpers read
 * RallarexSystemChannelLayout, the state every step shares.
 */
namespace RALLAREX.SoundTools.Features.SystemSetup
{
    using RALLAREX.SoundTools.Model;

    using RALBEVAN.Devices;
    using RALBEVAN.Events;
    using RALBEVAN.Framework;
    using RALBEVAN.RENNEDOR.Library_Objects.LibraryEntries;
    using RALBEVAN.RENNEDOR.Library_Objects.LibraryEntriesRALLAREX;

    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Net;
    using System.Reactive.Linq;
    using System.Text;
    using System.Xml.Serialization;

    using Design.UserControls;

    /// <summary>
    /// The view model.
    /// </summary>
    public partial class ViewModel
    {
        #region update

        /// <summary>
        /// Builds the update but does not run it. The returned group holds at most one task, which
        /// writes the whole parameter RAM image. The caller executes the group and so controls
        /// timing and threading. If building the packet throws, the group comes back empty and the
        /// error goes out only as a status message.
        /// </summary>
        public UpdateTaskGroup UpdateDsp(bool restToFactory)
        {
            var updateTasks = new UpdateTaskGroup("Update RALLAREX");

            try
            {
                // The packet is built once, up front, so a failure in GetParameterRAMData or
                // CreateWorkPacket lands in the catch below before any task exists. The
                // restToFactory flag is passed straight to GetParameterRAMData, which picks the
                // data.
                var writeParameterRam = this.CreateWorkPacket(DeviceCommand.WriteParameterRam, this.GetParameterRAMData(restToFactory));

                // The task's delegate ignores its packet argument and writes the captured
                // writeParameterRam. Whatever packet the task runner passes in, this same prebuilt
                // packet is what gets written.
                var writeParameterRamTask = new UpdateTask("Write Parameter RAM", "", writeParameterRam, (packet) => this.ExecuteWrite(writeParameterRam))
                {
                    OnSuccess = () =>
                    {
                    },
                    OnError = () =>
                    {
                        // Failure is reported by publishing through EventBroker rather than by a
                        // return value, because this runs later, when the group is executed, after
                        // UpdateDsp has already returned.
                        EventBroker.Publish(new OperationFailedEvent() { FailureMessage = "An error occurred while writing to RALLAREX.  If this error persists, please contact customer support." }, this);
                    }
                };

                updateTasks.Add(writeParameterRamTask);
            }
            catch (Exception ex)
            {
                // The exception is concatenated whole, so the status text includes its type,
                // message and stack trace, not only the message.
                string statusMessage = "Failed to update RALLAREX (error " + ex + ")";

                this.NotifyStatusMessage(statusMessage);
            }

            return updateTasks;
        }

        /// <summary>
        /// Static, so it touches no view-model state and reports only through its return value and
        /// statusMessage. It returns true only when the device answers with an ACK header. A NACK
        /// or CommandFailed reply, a null header and a null manager all return false, each with its
        /// own message.
        /// </summary>
        public static bool WriteConfigurationThread(
            RennedorProtocolManager protocolManager,
            string config,
            out string statusMessage)
        {
            statusMessage = "";

            // Send the miscellaneous updates.
            if (protocolManager != null)
            {
                // The configuration string travels as its raw UTF-8 bytes, with no length prefix
                // or terminator added here.
                var workPacket = CreateWorkPacket(DeviceCommand.SetParameterRamConfiguration, Encoding.UTF8.GetBytes(config).ToList());

                RennedorPacketHeader header = null;
                List<byte> data = null;

                // Lists every reply the exchange accepts. Only ACK counts as success below; NACK
                // and CommandFailed are expected so the call can return their header and data
                // instead of waiting for something else.
                var expectedResponses = new List<DeviceResponse>
                                            {
                                                DeviceResponse.ACK,
                                                DeviceResponse.NACK,
                                                DeviceResponse.CommandFailed,
                                            };

                // The header and data come back through ref parameters. A header still null
                // afterwards means no usable reply arrived.
                protocolManager.WriteDeviceAndReadResponse(
                    workPacket,
                    expectedResponses,
                    ref header,
                    ref data);

                // When a header is present, data is assumed to hold the reply payload, which is
                // read as ASCII so it can be shown in the error text.
                if (header != null)
                {
                    string info = Encoding.ASCII.GetString(data.ToArray());
                    if (header.Command == DeviceCommand.ACK)
                    {
                        statusMessage = "RALLAREX configuration updated.";
                        return true;
                    }
                    else
                    {
                        statusMessage = "Error: Failed to update bridge configuration!(" + info + ") ";
                        return false;
                    }
                }
                else
                {
                    statusMessage = "Null header returned.";
                    return false;
                }
            }
            else
            {
                // This branch falls through to the final return, so a missing manager also yields
                // false.
                statusMessage = "Null protocol manager.";
            }

            return false;
        }

        #endregion update

        #region model types

        /// <summary>
        /// Gets or sets the left model.
        /// </summary>
        private string leftModel
        {
            // There is no backing field. Each of these private model properties reads and writes
            // RallarexSystemChannelLayout directly, so a change made through either path is seen
            // by the other at once.
            get
            {
                return this.RallarexSystemChannelLayout.LeftModel;
            }

            set
            {
                this.RallarexSystemChannelLayout.LeftModel = value;
            }
        }

        /// <summary>
        /// Gets or sets the right model.
        /// </summary>
        private string rightModel
        {
            get
            {
                return this.RallarexSystemChannelLayout.RightModel;
            }

            set
            {
                this.RallarexSystemChannelLayout.RightModel = value;
            }
        }

        /// <summary>
        /// Gets or sets the center model.
        /// </summary>
        private string centerModel
        {
            get
            {
                return this.RallarexSystemChannelLayout.CenterModel;
            }

            set
            {
                this.RallarexSystemChannelLayout.CenterModel = value;
            }
        }

        /// <summary>
        /// Gets or sets the side model.
        /// </summary>
        private string sideModel
        {
            get
            {
                return this.RallarexSystemChannelLayout.SideModel;
            }

            set
            {
                this.RallarexSystemChannelLayout.SideModel = value;
            }
        }

        /// <summary>
        /// Gets or sets the sub1 model.
        /// </summary>
        private string sub1Model
        {
            get
            {
                return this.RallarexSystemChannelLayout.Sub1Model;
            }

            set
            {
                this.RallarexSystemChannelLayout.Sub1Model = value;
            }
        }

        /// <summary>
        /// Gets or sets the sub2 model.
        /// </summary>
        private string sub2Model
        {
            get
            {
                return this.RallarexSystemChannelLayout.Sub2Model;
            }

            set
            {
                this.RallarexSystemChannelLayout.Sub2Model = value;
            }
        }

        /// <summary>
        /// Gets or sets the top model.
        /// </summary>
        private string topModel
        {
            get
            {
                return this.RallarexSystemChannelLayout.TopModel;
            }

            set
            {
                this.RallarexSystemChannelLayout.TopModel = value;
            }
        }

        /// <summary>
        /// Gets or sets the rear model.
        /// </summary>
        private string rearModel
        {
            get
            {
                return this.RallarexSystemChannelLayout.RearModel;
            }

            set
            {
                this.RallarexSystemChannelLayout.RearModel = value;
            }
        }

        #endregion

        #region sub calculations

        /// <summary>
        /// Sums the wall and corner distances of every sub position assigned to chanNumber. For
        /// example, if both the left and right subs are on channel 1 with wall distances 2 and 3,
        /// toWall comes out as 5. If no position uses the channel, both outputs are 0.
        /// </summary>
        private void FindSubDistance(out double toWall, out double toCorner, int chanNumber)
        {
            double totalToCorner = 0;
            double totalToWall = 0;

            // These are separate ifs rather than else-ifs, so positions sharing a channel add
            // together. GetSubDistance, by contrast, returns only the first match.
            if (this.RallarexSystemChannelLayout.LeftSubChannelNumber == chanNumber)
            {
                totalToCorner += this.RallarexSystemChannelLayout.DistanceToLeftSubSpeaker.DistanceToCorner;
                totalToWall += this.RallarexSystemChannelLayout.DistanceToLeftSubSpeaker.DistanceToWall;
            }

            if (this.RallarexSystemChannelLayout.RightSubChannelNumber == chanNumber)
            {
                totalToCorner += this.RallarexSystemChannelLayout.DistanceToRightSubSpeaker.DistanceToCorner;
                totalToWall += this.RallarexSystemChannelLayout.DistanceToRightSubSpeaker.DistanceToWall;
            }

            if (this.RallarexSystemChannelLayout.RearSubChannelNumber == chanNumber)
            {
                totalToCorner += this.RallarexSystemChannelLayout.DistanceToRearSubSpeaker.DistanceToCorner;
                totalToWall += this.RallarexSystemChannelLayout.DistanceToRearSubSpeaker.DistanceToWall;
            }

            if (this.RallarexSystemChannelLayout.CenterSubChannelNumber == chanNumber)
            {
                totalToCorner += this.RallarexSystemChannelLayout.DistanceToCenterSubSpeaker.DistanceToCorner;
                totalToWall += this.RallarexSystemChannelLayout.DistanceToCenterSubSpeaker.DistanceToWall;
            }

            toWall = totalToWall;
            toCorner = totalToCorner;
        }

        /// <summary>
        /// Returns a trim in dB for the sub on chanNumber. It adds a wall term, a corner term, the
        /// LFE offset, a sensitivity correction, a distance correction and a routing offset. A null
        /// distance, meaning no sub is on that channel, short-circuits to 0 before any setting is
        /// read. The numberOfSub argument does not enter the calculation.
        /// </summary>
        private double CalculateSubOffset(string model, DistanceToSpeaker distance, int numberOfSub, int chanNumber)
        {
            if (distance == null)
            {
                return 0;
            }

            var subLFEPlus10SplOffset = 6.0;
            var subReferenceDB = 5.0;
            var subReferenceDistance = 10.0;

            // Each setting is parsed into the local through an out parameter, so the value after
            // this point is whatever TryParse leaves there, not necessarily the initializer above.
            double.TryParse(GetSetting("subLFEPlus10SplOffset"), out subLFEPlus10SplOffset);
            double.TryParse(GetSetting("subReferenceDB"), out subReferenceDB);
            double.TryParse(GetSetting("subReferenceDistance"), out subReferenceDistance);

            double distanceToWall;
            double distanceToCorner;
            var distanceToChair = this.RallarexSystemChannelLayout.AverageDistanceToChair;

            // Only this factor checks TryParse's result: a missing or non-numeric
            // levelAdjustmentFactor becomes 0.67. That value scales the distance term below.
            var attenuationPerDouble = 1.0;
            if (!double.TryParse(GetSetting("levelAdjustmentFactor"), out attenuationPerDouble))
            {
                attenuationPerDouble = .67; // Classic Behavior
            }

            // Feeds the wall and corner terms. It uses the summed distances of all positions on
            // this channel, while the distance term uses the single DistanceToSpeaker passed in.
            this.FindSubDistance(out distanceToWall, out distanceToCorner, chanNumber);

            var speaker = GetSpeakerModel(model);
            var modelSensitivity = speaker.Sensitivity;

            // The sensitivity correction is the normalization minus the model's rated sensitivity.
            // A 92 normalization with an 88 model gives +4 dB, so a less sensitive speaker gets
            // more gain.
            var sensitivityNormalization = 92.0;
            double.TryParse(GetSetting("sensitivityNormlization"), out sensitivityNormalization);

            var sensitivityOffset = sensitivityNormalization - modelSensitivity;
            // Sets the dB change per unit of distance. With subReferenceDB 5 and
            // subReferenceDistance 10, the ratio is 0.5, so a wall distance of 4 adds 2 dB.
            var wallRatio = subReferenceDB / subReferenceDistance;

            var subWallOffset = wallRatio * distanceToWall;
            // This term is measured against the reference distance, so it goes negative when the
            // sub sits closer to the corner. With ratio 0.5 and reference 10, a corner distance of
            // 12 gives +1 and a corner distance of 6 gives -2.
            var subCornerOffset = wallRatio * (distanceToCorner - subReferenceDistance);

            // Compares this sub's distance to the layout's average seat distance. A sub at 20 with
            // an average of 10 gives 20*log10(2), about 6.02, which the 0.67 factor scales to
            // about 4.03 dB. At equal distances the term is 0.
            var distanceOffset = 20.0 * Math.Log10(distance.DistanceToChair / distanceToChair) * attenuationPerDouble;
            // The key is built from the layout's SubCount; for example, a SubCount of 2 reads
            // "onBassManagmentRoute2SubDb". double.Parse throws if that setting is absent or not
            // numeric.
            var routingOffset = double.Parse(GetSetting("onBassManagmentRoute" + this.RallarexSystemChannelLayout.SubCount + "SubDb"));
            // Using the sample values above, 2 + 1 + LFE offset + 4 + 4.03 + routing offset gives
            // the trim that ActivateAmp stores as Sub1TrimOffset or Sub2TrimOffset.
            var subGain = subWallOffset + subCornerOffset + subLFEPlus10SplOffset + sensitivityOffset + distanceOffset + routingOffset;
            return subGain;
        }

        /// <summary>
        /// Returns the distance record of the first sub position on Channel, checking left, right,
        /// center and rear in that order, or null if none uses it. Callers treat null as "no sub on
        /// this channel".
        /// </summary>
        private DistanceToSpeaker GetSubDistance(int Channel)
        {
            if (this.RallarexSystemChannelLayout.LeftSubChannelNumber == Channel)
            {
                return this.RallarexSystemChannelLayout.DistanceToLeftSubSpeaker;
            }
            else if (this.RallarexSystemChannelLayout.RightSubChannelNumber == Channel)
            {
                return this.RallarexSystemChannelLayout.DistanceToRightSubSpeaker;
            }
            else if (this.RallarexSystemChannelLayout.CenterSubChannelNumber == Channel)
            {
                return this.RallarexSystemChannelLayout.DistanceToCenterSubSpeaker;
            }
            else if (this.RallarexSystemChannelLayout.RearSubChannelNumber == Channel)
            {
                return this.RallarexSystemChannelLayout.DistanceToRearSubSpeaker;
            }

            return null;
        }

        /// <summary>
        /// The count is 2 if any sub position is assigned to channel 2, otherwise 1, even when no
        /// sub is configured at all.
        /// </summary>
        private int GetNumberOfSubChannels()
        {
            if (GetSubDistance(2) != null)
            {
                return 2;
            }
            else
            {
                return 1;
            }
        }
        #endregion sub calculations
        #region Mute Unmute

        /// <summary>
        /// Writes the mute-on data to one channel. channelNumber is 1-based and indexes
        /// ChannelAddress at channelNumber-1, so channel 1 uses the first address. It returns false
        /// only on a non-ACK reply; a null header counts as success.
        /// </summary>
        private bool MuteChannel(int channelNumber)
        {
            // The stored address is narrowed to ushort for the Write packet.
            ushort address = (ushort)_ucMuteOn.MuteObject.ChannelAddress[channelNumber - 1];
            var data = DataManager.ConvertHextoBytes(_ucMuteOn.MuteObject.Data);

            RennedorWorkPacket writeMute = this.CreateWorkPacket(DeviceCommand.Write, address, data);

            RennedorPacketHeader header = null;
            List<byte> returndata = null;

            var expectedResponses = new List<DeviceResponse>
                                            {
                                                DeviceResponse.ACK,
                                                DeviceResponse.NACK,
                                                DeviceResponse.CommandFailed,
                                            };
            // Uses the _protocolManager field directly, with no null check before the call, unlike
            // UnMuteChannel.
            _protocolManager.WriteDeviceAndReadResponse(
                writeMute,
                expectedResponses,
                ref header,
                ref returndata);

            // Reporting goes through NotifyErrorMessage, and the false return tells the caller
            // this channel did not take the mute.
            if (header != null)
            {
                string info = Encoding.ASCII.GetString(returndata.ToArray());
                if (header.Command != DeviceCommand.ACK)
                {
                    string configMessage = "Error: Failed to update bridge configuration!(" + info + ") ";
                    this.NotifyErrorMessage(configMessage);
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Mirrors MuteChannel but writes the _ucMuteOff data. It returns false up front when no
        /// protocol manager exists.
        /// </summary>
        private bool UnMuteChannel(int channelNumber)
        {
            if (_protocolManager == null)
            {
                return false;
            }

            // The same 1-based channelNumber to address index mapping applies as in MuteChannel.
            ushort address = (ushort)_ucMuteOff.MuteObject.ChannelAddress[channelNumber - 1];
            var data = DataManager.ConvertHextoBytes(_ucMuteOff.MuteObject.Data);
            RennedorWorkPacket writeMute = this.CreateWorkPacket(DeviceCommand.Write, address, data);

            RennedorPacketHeader header = null;
            List<byte> returndata = null;

            var expectedResponses = new List<DeviceResponse>
                                            {
                                                DeviceResponse.ACK,
                                                DeviceResponse.NACK,
                                                DeviceResponse.CommandFailed,
                                            };

            _protocolManager.WriteDeviceAndReadResponse(
                writeMute,
                expectedResponses,
                ref header,
                ref returndata);

            if (header != null)
            {
                string info = Encoding.ASCII.GetString(returndata.ToArray());
                if (header.Command != DeviceCommand.ACK)
                {
                    string configMessage = "Error: Failed to update bridge configuration!(" + info + ") ";
                    this.NotifyErrorMessage(configMessage);
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Mutes using the _muteOn object in one packet. The write goes to channel 1's address, and
        /// the payload repeats the first mute data entry eight times.
        /// </summary>
        public bool speakerMuteAll()
        {
            if (_protocolManager == null)
            {
                return false;
            }

            int channelNumber = 1;
            ushort address = (ushort)_muteOn.MuteObject.ChannelAddress[channelNumber - 1];
            // Only Data[0] is used. All eight entries are copies of it, so any other entries in
            // the mute object's Data play no part here.
            string[] bytes32 = {_muteOn.MuteObject.Data[0], _muteOn.MuteObject.Data[0], _muteOn.MuteObject.Data[0],
                                        _muteOn.MuteObject.Data[0], _muteOn.MuteObject.Data[0], _muteOn.MuteObject.Data[0],
                                        _muteOn.MuteObject.Data[0], _muteOn.MuteObject.Data[0]};

            var data = DataManager.ConvertHextoBytes(bytes32);
            RennedorWorkPacket writeMute = this.CreateWorkPacket(DeviceCommand.Write, address, data);

            RennedorPacketHeader header = null;
            List<byte> returndata = null;

            var expectedResponses = new List<DeviceResponse>
                                            {
                                                DeviceResponse.ACK,
                                                DeviceResponse.NACK,
                                                DeviceResponse.CommandFailed,
                                            };

            // The reply is handled as in MuteChannel: a non-ACK reply reports and returns false,
            // and a null header returns true.
            _protocolManager.WriteDeviceAndReadResponse(
                writeMute,
                expectedResponses,
                ref header,
                ref returndata);

            if (header != null)
            {
                string info = Encoding.ASCII.GetString(returndata.ToArray());
                if (header.Command != DeviceCommand.ACK)
                {
                    string configMessage = "Error: Failed to update bridge configuration!(" + info + ") ";
                    this.NotifyErrorMessage(configMessage);
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Same single-packet pattern as speakerMuteAll, but built from _ucMuteOn, with its own
        /// failure text. ActivateAmp calls this first, before any configuration is written.
        /// </summary>
        public bool ucMuteAll()
        {
            if (_protocolManager == null)
            {
                return false;
            }

            int channelNumber = 1;
            ushort address = (ushort)_ucMuteOn.MuteObject.ChannelAddress[channelNumber - 1];
            // The payload again repeats the first data entry eight times, written at the first
            // channel's address.
            string[] bytes32 = {_ucMuteOn.MuteObject.Data[0], _ucMuteOn.MuteObject.Data[0], _ucMuteOn.MuteObject.Data[0],
                                        _ucMuteOn.MuteObject.Data[0], _ucMuteOn.MuteObject.Data[0], _ucMuteOn.MuteObject.Data[0],
                                        _ucMuteOn.MuteObject.Data[0], _ucMuteOn.MuteObject.Data[0]};

            var data = DataManager.ConvertHextoBytes(bytes32);
            RennedorWorkPacket writeMute = this.CreateWorkPacket(DeviceCommand.Write, address, data);

            RennedorPacketHeader header = null;
            List<byte> returndata = null;

            var expectedResponses = new List<DeviceResponse>
                                            {
                                                DeviceResponse.ACK,
                                                DeviceResponse.NACK,
                                                DeviceResponse.CommandFailed,
                                            };

            _protocolManager.WriteDeviceAndReadResponse(
                writeMute,
                expectedResponses,
                ref header,
                ref returndata);

            if (header != null)
            {
                string info = Encoding.ASCII.GetString(returndata.ToArray());
                if (header.Command != DeviceCommand.ACK)
                {
                    string configMessage = "Error: Failed to mute channels!(" + info + ") ";
                    this.NotifyErrorMessage(configMessage);
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// This is the unmute counterpart of ucMuteAll, built from _ucMuteOff. Unlike ucMuteAll, it
        /// reads _protocolManager without first checking it for null.
        /// </summary>
        public bool ucUnmuteAll()
        {
            int channelNumber = 1;
            ushort address = (ushort)_ucMuteOff.MuteObject.ChannelAddress[channelNumber - 1];
            string[] bytes32 = {_ucMuteOff.MuteObject.Data[0], _ucMuteOff.MuteObject.Data[0], _ucMuteOff.MuteObject.Data[0],
                                        _ucMuteOff.MuteObject.Data[0], _ucMuteOff.MuteObject.Data[0], _ucMuteOff.MuteObject.Data[0],
                                        _ucMuteOff.MuteObject.Data[0], _ucMuteOff.MuteObject.Data[0]};

            var data = DataManager.ConvertHextoBytes(bytes32);
            RennedorWorkPacket writeMute = this.CreateWorkPacket(DeviceCommand.Write, address, data);

            RennedorPacketHeader header = null;
            List<byte> returndata = null;

            var expectedResponses = new List<DeviceResponse>
                                            {
                                                DeviceResponse.ACK,
                                                DeviceResponse.NACK,
                                                DeviceResponse.CommandFailed,
                                            };

            _protocolManager.WriteDeviceAndReadResponse(
                writeMute,
                expectedResponses,
                ref header,
                ref returndata);

            if (header != null)
            {
                string info = Encoding.ASCII.GetString(returndata.ToArray());
                if (header.Command != DeviceCommand.ACK)
                {
                    string configMessage = "Error: Failed to unmute channels!(" + info + ") ";
                    this.NotifyErrorMessage(configMessage);
                    return false;
                }
            }

            return true;
        }
        #endregion Mute Unmute

        /// <summary>
        /// Resets the shared error state that ActivateAmp polls after each write step. ActivateAmp
        /// calls this before each retry, so the retry's outcome is judged on its own.
        /// </summary>
        private void ClearError()
        {
            hasLastError = false;
            lastErrorMessage = "";
        }
        /// <summary>
        /// Activates the amp.
        /// </summary>
        /// <returns>
        /// </returns>
        public bool ActivateAmp()
        {
            // Every step below runs inside this try, so an exception from any step, such as a
            // settings parse failure, ends the sequence in the catch.
            try
            {
                IntObjects();

                if (_protocolManager == null)
                {
                    return false;
                }

                // When only the trims changed, the DSP writes are skipped. The method clears the
                // trim flag, signals the layout change and returns true without any device
                // traffic.
                if (_isTrimDirty == true && _isDspDirty == false)
                {
                    _isTrimDirty = false;

                    this.SignalChangeSystemChannelLayout();
                    return true;
                }

                // numSubs ends up 2 when any sub position uses channel 2, otherwise 1. The if/else
                // that follows recomputes the same value from GetSubDistance(2).
                int numSubs = GetNumberOfSubChannels();

                if (GetSubDistance(2) == null)
                {
                    numSubs = 1;
                }
                else
                {
                    numSubs = 2;
                }

                // Both trims are recomputed before anything is sent. A sub channel with no
                // assigned position gets 0, because GetSubDistance returns null for it.
                RallarexSystemChannelLayout.Sub1TrimOffset = this.CalculateSubOffset(this.RallarexSystemChannelLayout.Sub1Model, this.GetSubDistance(1), numSubs, 1);
                RallarexSystemChannelLayout.Sub2TrimOffset = this.CalculateSubOffset(this.RallarexSystemChannelLayout.Sub2Model, this.GetSubDistance(2), numSubs, 2);

                // The result of the retry is ignored, and ClearError below wipes any error it
                // raised, so a failed mute never stops the sequence.
                if (!ucMuteAll())
                {
                    // second chance to retry
                    ucMuteAll();
                }

                // Start the checked steps with no error pending. From here, each step is judged by
                // hasLastError: on an error it is cleared and the step runs once more, and a
                // second error returns false.
                ClearError();

                speakerMuteAll();
                if (hasLastError)
                {
                    ClearError();

                    // second chance to retry
                    speakerMuteAll();
                    if (hasLastError)
                    {
                        return false;
                    }
                }

                // The order matters: speaker programs go out while the outputs are muted, then
                // bridge state, bass management, delay and levels, surface correction and
                // compressor. Sub gain is written last, before the unmute.
                WriteSpeakerPrograms();
                if (hasLastError)
                {
                    ClearError();

                    // second chance to retry
                    WriteSpeakerPrograms();
                    if (hasLastError)
                    {
                        return false;
                    }
                }

                // WriteBridgeState always returns true, so only hasLastError can trigger the retry
                // here.
                WriteBridgeState(_protocolManager, RallarexSystemChannelLayout.IsBridged34, RallarexSystemChannelLayout.IsBridged56, RallarexSystemChannelLayout.IsBridged78);

                if (hasLastError)
                {
                    ClearError();

                    // second chance to retry
                    WriteBridgeState(_protocolManager, RallarexSystemChannelLayout.IsBridged34, RallarexSystemChannelLayout.IsBridged56, RallarexSystemChannelLayout.IsBridged78);
                    if (hasLastError)
                    {
                        return false;
                    }
                }
                
                WriteBassManagementToDsp();
                if (hasLastError)
                {
                    ClearError();

                    // second chance to retry
                    WriteBassManagementToDsp();
                    if (hasLastError)
                    {
                        return false;
                    }
                }

                WriteDelayAndLevelsToDsp();
                if (hasLastError)
                {
                    ClearError();

                    // second chance to retry
                    WriteDelayAndLevelsToDsp();
                    if (hasLastError)
                    {
                        return false;
                    }
                }

                WriteSurfaceCorrectionToDsp();

                if (hasLastError)
                {
                    ClearError();

                    // second chance to retry
                    WriteSurfaceCorrectionToDsp();
                    if (hasLastError)
                    {
                        return false;
                    }
                }

                WriteCompressorToDSP();
                if (hasLastError)
                {
                    ClearError();

                    // second chance to retry
                    WriteCompressorToDSP();
                    if (hasLastError)
                    {
                        return false;
                    }
                }

                // The same SubTrim value is written to the left sub's channel. The right sub's
                // channel is written only if it is 2, which covers a second sub on its own
                // channel.
                WriteSubGainToDSP(this.RallarexSystemChannelLayout.SubTrim, this.RallarexSystemChannelLayout.LeftSubChannelNumber);
                if (hasLastError)
                {
                    ClearError();

                    // second chance to retry
                    WriteSubGainToDSP(this.RallarexSystemChannelLayout.SubTrim, this.RallarexSystemChannelLayout.LeftSubChannelNumber);
                    if (hasLastError)
                    {
                        return false;
                    }
                }

                // With a single sub, the right sub position is on channel 1 or unused, so no
                // second gain write happens.
                if (this.RallarexSystemChannelLayout.RightSubChannelNumber == 2)
                {
                    WriteSubGainToDSP(this.RallarexSystemChannelLayout.SubTrim, this.RallarexSystemChannelLayout.RightSubChannelNumber);
                    if (hasLastError)
                    {
                        ClearError();

                        // second chance to retry
                        WriteSubGainToDSP(
                            this.RallarexSystemChannelLayout.SubTrim,
                            this.RallarexSystemChannelLayout.RightSubChannelNumber);
                        if (hasLastError)
                        {
                            return false;
                        }
                    }
                }

                // As with the mute at the start, the unmute's retry result is ignored and its
                // errors are cleared, so the display write below starts with no pending error.
                if (!ucUnmuteAll())
                {
                    // second chance to retry
                    ucUnmuteAll();
                }

                ClearError();

                // The display text comes from GetDisplay(true) and is written at address 0. Its
                // status message is not used further.
                string statusMessage;

                // Write the last display text to the device.
                WriteDisplay(0, this.GetDisplay(true), _protocolManager, out statusMessage);

                if (hasLastError)
                {
                    ClearError();

                    // second chance to retry
                    WriteDisplay(0, this.GetDisplay(true), _protocolManager, out statusMessage);
                    if (hasLastError)
                    {
                        return false;
                    }
                }

                // These flags change only after every step has passed. An early return false
                // leaves _isDspDirty as it was, so the next call repeats the full sequence.
                _isDspDirty = false;
                _isTrimDirty = false;
                _isFlashDirty = true;

                this.SignalChangeSystemChannelLayout();
            }
            catch (Exception exc)
            {
                // Any exception, including a settings parse failure, shows a modal error over the
                // wizard view and then returns false.
                ErrorMessageWindow errorWindow = new ErrorMessageWindow(
                    "An error occured while writing to RALLAREX.  If this presists, please call customer support.",
                    _wizardView);
                errorWindow.ShowDialog();
                return false;
            }

            return true;
        }

        /// <summary>
        /// Writes the display text to the RALLAREX.
        /// </summary>
        /// <param name="displayText">
        /// The display Text.
        /// </param>
        /// <param name="protocolManager">
        /// The protocol Manager.
        /// </param>
        /// <param name="statusMessage">
        /// The status Message.
        /// </param>
        public bool WriteDisplayImageThread(string displayText, RennedorProtocolManager protocolManager, out string statusMessage)
        {
            // Sends the text as a LogoImage command payload, with no address prefix. Unlike
            // WriteDisplay, this method does not check protocolManager for null.
            RennedorWorkPacket logoImagePacket = new RennedorWorkPacket(DeviceCommand.LogoImage);

            logoImagePacket.Data.AddRange(Encoding.UTF8.GetBytes(displayText).ToList());

            statusMessage = string.Empty;

            RennedorPacketHeader header = null;
            List<byte> data = null;

            var expectedResponses = new List<DeviceResponse>
                                            {
                                                DeviceResponse.ACK,
                                                DeviceResponse.NACK,
                                                DeviceResponse.CommandFailed,
                                            };

            protocolManager.WriteDeviceAndReadResponse(
                logoImagePacket,
                expectedResponses,
                ref header,
                ref data);

            // A null header counts as success, leaving statusMessage empty. Only a non-ACK reply
            // is reported and returns false.
            if (header != null)
            {
                string info = Encoding.ASCII.GetString(data.ToArray());
                if (header.Command == DeviceCommand.ACK)
                {
                    statusMessage = "RALLAREX display updated.";
                }
                else
                {
                    statusMessage = "Error: Failed to update RALLAREX display!(" + info + ") ";
                    this.NotifyErrorMessage(statusMessage);
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Writes the display text to the RALLAREX.
        /// </summary>
        /// <param name="address">
        /// The address.
        /// </param>
        /// <param name="displayText">
        /// The display Text.
        /// </param>
        /// <param name="protocolManager">
        /// The protocol Manager.
        /// </param>
        /// <param name="statusMessage">
        /// The status Message.
        /// </param>
        public bool WriteDisplay(ushort address, string displayText, RennedorProtocolManager protocolManager, out string statusMessage)
        {
            // Without a manager, this returns false with a "not connected" message and sends
            // nothing.
            if (protocolManager == null)
            {
                statusMessage = string.Format("RALLAREX not connected;");
                return false;
            }

            RennedorWorkPacket cmdSetDisplay = new RennedorWorkPacket(DeviceCommand.SetDisplay);
            // Converts the address to big-endian before the text. On a little-endian host, address
            // 0x0102 is sent as bytes 01 02, and address 0, as ActivateAmp uses, as 00 00. The
            // cast to Int16 keeps the result at exactly two bytes.
            var networkOrderAddress = IPAddress.HostToNetworkOrder((Int16)address);
            cmdSetDisplay.Data.AddRange(BitConverter.GetBytes(networkOrderAddress));
            cmdSetDisplay.Data.AddRange(Encoding.UTF8.GetBytes(displayText).ToList());

            statusMessage = string.Empty;

            RennedorPacketHeader header = null;
            List<byte> data = null;

            var expectedResponses = new List<DeviceResponse>
                                            {
                                                DeviceResponse.ACK,
                                                DeviceResponse.NACK,
                                                DeviceResponse.CommandFailed,
                                            };

            protocolManager.WriteDeviceAndReadResponse(
                cmdSetDisplay,
                expectedResponses,
                ref header,
                ref data);

            // As in WriteDisplayImageThread, a missing header returns true with an empty status,
            // and only a non-ACK reply returns false.
            if (header != null)
            {
                string info = Encoding.ASCII.GetString(data.ToArray());
                if (header.Command == DeviceCommand.ACK)
                {
                    statusMessage = "RALLAREX display updated.";
                }
                else
                {
                    statusMessage = "Error: Failed to update RALLAREX display!(" + info + ") ";
                    this.NotifyErrorMessage(statusMessage);
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Writes the speaker programs.
        /// </summary>
        private void WriteSpeakerPrograms()
        {
            // Each position is programmed only when its model name is non-empty and
            // GetSpeakerModel finds the model. A missing model is skipped silently, with no error.
            if (!string.IsNullOrEmpty(leftModel))
            {
                var localModelName = leftModel;
                var localChannel = this.RallarexSystemChannelLayout.LeftChannelNumber;
                var localSpeaker = GetSpeakerModel(localModelName);
                if (localSpeaker != null)
                {
                    WriteSpeakerProgram(WriteSpeakerModelDSP(localSpeaker, localChannel), localChannel);
                }
            }

            if (!string.IsNullOrEmpty(rightModel))
            {
                var localModelName = rightModel;
                var localChannel = this.RallarexSystemChannelLayout.RightChannelNumber;
                var localSpeaker = GetSpeakerModel(localModelName);
                if (localSpeaker != null)
                {
                    WriteSpeakerProgram(WriteSpeakerModelDSP(localSpeaker, localChannel), localChannel);
                }
            }

            if (!string.IsNullOrEmpty(centerModel))
            {
                var localModelName = centerModel;
                var localChannel = this.RallarexSystemChannelLayout.CenterChannelNumber;
                var localSpeaker = GetSpeakerModel(localModelName);
                if (localSpeaker != null)
                {
                    WriteSpeakerProgram(WriteSpeakerModelDSP(localSpeaker, localChannel), localChannel);
                }
            }

            // Paired positions share one model, and each side is written only when its channel
            // number is positive. The left, right and center positions above do not make this
            // check.
            if (!string.IsNullOrEmpty(sideModel))
            {
                var localModelName = sideModel;
                var localLeftChannel = this.RallarexSystemChannelLayout.LeftSideChannelNumber;
                var localRightChannel = this.RallarexSystemChannelLayout.RightSideChannelNumber;
                var localSpeaker = GetSpeakerModel(localModelName);
                if (localSpeaker != null)
                {
                    if (localLeftChannel > 0)
                    {
                        WriteSpeakerProgram(WriteSpeakerModelDSP(localSpeaker, localLeftChannel), localLeftChannel);
                    }

                    if (localRightChannel > 0)
                    {
                        WriteSpeakerProgram(WriteSpeakerModelDSP(localSpeaker, localRightChannel), localRightChannel);
                    }
                }
            }

            if (!string.IsNullOrEmpty(rearModel))
            {
                var localModelName = rearModel;
                var localLeftChannel = this.RallarexSystemChannelLayout.LeftRearChannelNumber;
                var localRightChannel = this.RallarexSystemChannelLayout.RightRearChannelNumber;
                var localSpeaker = GetSpeakerModel(rearModel);
                if (localSpeaker != null)
                {
                    if (localLeftChannel > 0)
                    {
                        WriteSpeakerProgram(WriteSpeakerModelDSP(localSpeaker, localLeftChannel), localLeftChannel);
                    }

                    if (localRightChannel > 0)
                    {
                        WriteSpeakerProgram(WriteSpeakerModelDSP(localSpeaker, localRightChannel), localRightChannel);
                    }
                }
            }

            // The sub1 model goes to whichever of the left, right and center sub positions sit on
            // channel 1. The rear sub position is not consulted here.
            if (!string.IsNullOrEmpty(sub1Model))
            {
                var left = this.RallarexSystemChannelLayout.LeftSubChannelNumber;
                var right = this.RallarexSystemChannelLayout.RightSubChannelNumber;
                var center = this.RallarexSystemChannelLayout.CenterSubChannelNumber;
                var localSpeaker = GetSpeakerModel(sub1Model);
                if (localSpeaker != null)
                {
                    if (left == 1)
                    {
                        WriteSpeakerProgram(WriteSpeakerModelDSP(localSpeaker, left), left);
                    }

                    if (right == 1)
                    {
                        WriteSpeakerProgram(WriteSpeakerModelDSP(localSpeaker, right), right);
                    }

                    if (center == 1)
                    {
                        WriteSpeakerProgram(WriteSpeakerModelDSP(localSpeaker, center), center);
                    }
                }
            }

            // Same as above for the sub2 model on channel 2. Together the two blocks program each
            // sub channel with the model chosen for it.
            if (!string.IsNullOrEmpty(sub2Model))
            {
                var left = this.RallarexSystemChannelLayout.LeftSubChannelNumber;
                var right = this.RallarexSystemChannelLayout.RightSubChannelNumber;
                var center = this.RallarexSystemChannelLayout.CenterSubChannelNumber;
                var localSpeaker = GetSpeakerModel(sub2Model);
                if (localSpeaker != null)
                {
                    if (left == 2)
                    {
                        WriteSpeakerProgram(WriteSpeakerModelDSP(localSpeaker, left), left);
                    }

                    if (right == 2)
                    {
                        WriteSpeakerProgram(WriteSpeakerModelDSP(localSpeaker, right), right);
                    }

                    if (center == 2)
                    {
                        WriteSpeakerProgram(WriteSpeakerModelDSP(localSpeaker, center), center);
                    }
                }
            }

            // Top speakers follow the same paired rule as side and rear: the model is looked up
            // once and written to each positive channel.
            if (!string.IsNullOrEmpty(topModel))
            {
                var localModelName = topModel;
                var localLeftChannel = this.RallarexSystemChannelLayout.LeftTopChannelNumber;
                var localRightChannel = this.RallarexSystemChannelLayout.RightTopChannelNumber;
                var localSpeaker = GetSpeakerModel(topModel);
                if (localSpeaker != null)
                {
                    if (localLeftChannel > 0)
                    {
                        WriteSpeakerProgram(WriteSpeakerModelDSP(localSpeaker, localLeftChannel), localLeftChannel);
                    }

                    if (localRightChannel > 0)
                    {
                        WriteSpeakerProgram(WriteSpeakerModelDSP(localSpeaker, localRightChannel), localRightChannel);
                    }
                }
            }
        }

        /// <summary>
        /// Packs the three bridge flags into bits 1, 2 and 3 of one byte and sends it as
        /// ConfigurationFixRam. With all three true, the byte is 0x0E. With only 5-6 bridged, it is
        /// 0x04. Bit 0 and bits 4 to 7 stay 0.
        /// </summary>
        public bool WriteBridgeState(RennedorProtocolManager protocolManager, bool blt3_4, bool blt5_6, bool blt7_8)
        {
            byte fixRam = 0;
            BitSet(ref fixRam, 1, blt3_4);
            BitSet(ref fixRam, 2, blt5_6);
            BitSet(ref fixRam, 3, blt7_8);

            RennedorWorkPacket bridgeStatePacket = new RennedorWorkPacket(DeviceCommand.ConfigurationFixRam);
            // The payload is a fixed 64-byte block of zeros with the flag byte at index 4. All
            // other bytes are sent as 0.
            var data = new byte[64];
            data[4] = fixRam;
            bridgeStatePacket.Data.AddRange(data);

            RennedorPacketHeader header = null;
            List<byte> data1 = null;

            var expectedResponses = new List<DeviceResponse>
                                            {
                                                DeviceResponse.ACK,
                                                DeviceResponse.NACK,
                                                DeviceResponse.CommandFailed,
                                            };

            protocolManager.WriteDeviceAndReadResponse(
                bridgeStatePacket,
                expectedResponses,
                ref header,
                ref data1);

            // A non-ACK reply is reported through NotifyErrorMessage but does not change the
            // return value.
            if (header != null)
            {
                string info = Encoding.ASCII.GetString(data1.ToArray());
                if (header.Command != DeviceCommand.ACK)
                {
                    string configMessage = "Error: Failed to update bridge configuration!(" + info + ") ";
                    this.NotifyErrorMessage(configMessage);
                }
            }

            // Returns true in every path that reaches this point; ActivateAmp detects failure
            // through hasLastError instead.
            return true;
        }

        /// <summary>
        /// Sets or clears one bit of aByte in place. For example, pos 1 with value true turns 0x00
        /// into 0x02, and pos 1 with value false turns 0x0E into 0x0C. Positions 0 to 7 address the
        /// byte's bits; other bits are left alone.
        /// </summary>
        public static void BitSet(ref byte aByte, int pos, bool value)
        {
            if (value)
            {
                aByte = (byte)(aByte | (1 << pos));
            }
            else
            {
                //get a mask, example: pos=3 -> mask = 11110111
                //clear the bit by & with mask
                aByte = (byte)(aByte & ~(1 << pos));
            }
        }

        /// <summary>
        /// Same packing and 64-byte layout as WriteBridgeState, sent as ConfigurationFixFlash. It
        /// likewise returns true whatever the reply, reporting a non-ACK reply only through
        /// NotifyErrorMessage.
        /// </summary>
        public bool WriteBridgeStateToFlash(RennedorProtocolManager protocolManager, bool blt3_4, bool blt5_6, bool blt7_8)
        {
            byte fixFlash = 0;
            BitSet(ref fixFlash, 1, blt3_4);
            BitSet(ref fixFlash, 2, blt5_6);
            BitSet(ref fixFlash, 3, blt7_8);

            // Only the command differs from WriteBridgeState; the flag byte again goes at index 4
            // of a zeroed 64-byte block.
            RennedorWorkPacket bridgeStatePacket = new RennedorWorkPacket(DeviceCommand.ConfigurationFixFlash);
            var data = new byte[64];
            data[4] = fixFlash;
            bridgeStatePacket.Data.AddRange(data);

            RennedorPacketHeader header = null;
            List<byte> data1 = null;

            var expectedResponses = new List<DeviceResponse>
                                            {
                                                DeviceResponse.ACK,
                                                DeviceResponse.NACK,
                                                DeviceResponse.CommandFailed,
                                            };

            protocolManager.WriteDeviceAndReadResponse(
                bridgeStatePacket,
                expectedResponses,
                ref header,
                ref data1);

            if (header != null)
            {
                string info = Encoding.ASCII.GetString(data1.ToArray());
                if (header.Command != DeviceCommand.ACK)
                {
                    string configMessage = "Error: Failed to update bridge configuration!(" + info + ") ";
                    this.NotifyErrorMessage(configMessage);
                }
            }

            return true;
        }
    }
}
