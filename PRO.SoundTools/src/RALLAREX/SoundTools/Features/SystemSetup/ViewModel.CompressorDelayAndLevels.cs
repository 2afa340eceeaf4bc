/*
 * Computes per-channel compressor thresholds, delays and level trims for a speaker layout. The
 * results go either to the device as register writes or into a parameter RAM image. Each public
 * writer loads its shared inputs once: power modules, or a delay template plus reference
 * distances. It then calls an Add… helper once per channel, and the helper fills one dictionary
 * keyed by register address. TryAdd keeps the first value stored at an address, so the order of
 * the channel calls decides which value wins when addresses overlap. The DSP writers turn the
 * finished map into a group of write tasks and run it behind a modal progress window, while the
 * flash writer merges the map into the caller's parameter RAM.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;

using RALBEVAN.Framework;
using RALBEVAN.Events;

using RALBEVAN.Communication;
using RALBEVAN.Devices;

using RALLAREX.SoundTools.Design.UserControls;
using RALBEVAN.RENNEDOR.Library_Objects.BaseObjects;
using RALBEVAN.RENNEDOR.Library_Objects.LibraryEntriesRALLAREX;
using RALBEVAN.RENNEDOR.Library_Objects;
using RALLAREX.SoundTools.Model;

namespace RALLAREX.SoundTools.Features.SystemSetup
{
    using Delay = RALBEVAN.RENNEDOR.Library_Objects.LibraryEntriesRALLAREX.Delay;

    public partial class ViewModel
    {
        #region Commands
        #endregion

        #region Event Handlers

        #endregion

        #region IEventTarget Members

        #endregion

        #region Private Methods
        /// <summary>
        /// Writes compressor settings for every channel in the layout to the device. It runs the
        /// byte-map AddCompressor for nine full-range channels and four sub channels, then sends
        /// one write task per entry of the compacted map.
        /// </summary>
        public void WriteCompressorToDSP()
        {
            // The setting is split on commas and the array is passed to every AddCompressor call;
            // AddCompressor takes it as a parameter but never reads it.
            string rallarexModelSetting = GetSetting("rallarexModelSetting");
            string[] rallarexPowers = rallarexModelSetting.Split(',');
            // The four modules are fetched once and shared by all the AddCompressor calls below.
            // AddCompressor overwrites ThresholdGainDB on the module it uses just before reading
            // its parameters, so each channel's value is set before it is read.
            PowerModule softKnee6 = GetSpeakerPowerModule("sft6");
            PowerModule hardKnee6 = GetSpeakerPowerModule("hrd6");
            PowerModule softKnee3 = GetSpeakerPowerModule("sft3");
            PowerModule hardKnee3 = GetSpeakerPowerModule("hrd3");

            // The group gathers every register write so that one progress window can run them
            // together.
            UpdateTaskGroup dataGroup = new UpdateTaskGroup("Delay Update");
            // Keys are register addresses and values are the bytes to write; a second write to the
            // same address is ignored.
            ConcurrentDictionary<ushort, List<byte>> dspRegisterMap = new ConcurrentDictionary<ushort, List<byte>>();

            // A channel whose number is below 1 is skipped inside AddCompressor, so unassigned
            // outputs need no check here.
            AddCompressor(ref dspRegisterMap, RallarexSystemChannelLayout.LeftChannelNumber, RallarexSystemChannelLayout.LeftModel, rallarexPowers, softKnee3, hardKnee3, softKnee6, hardKnee6, false);
            AddCompressor(ref dspRegisterMap, RallarexSystemChannelLayout.RightChannelNumber, RallarexSystemChannelLayout.RightModel, rallarexPowers, softKnee3, hardKnee3, softKnee6, hardKnee6, false);
            AddCompressor(ref dspRegisterMap, RallarexSystemChannelLayout.CenterChannelNumber, RallarexSystemChannelLayout.CenterModel, rallarexPowers, softKnee3, hardKnee3, softKnee6, hardKnee6, false);
            AddCompressor(ref dspRegisterMap, RallarexSystemChannelLayout.LeftSideChannelNumber, RallarexSystemChannelLayout.SideModel, rallarexPowers, softKnee3, hardKnee3, softKnee6, hardKnee6, false);
            AddCompressor(ref dspRegisterMap, RallarexSystemChannelLayout.RightSideChannelNumber, RallarexSystemChannelLayout.SideModel, rallarexPowers, softKnee3, hardKnee3, softKnee6, hardKnee6, false);
            AddCompressor(ref dspRegisterMap, RallarexSystemChannelLayout.LeftTopChannelNumber, RallarexSystemChannelLayout.TopModel, rallarexPowers, softKnee3, hardKnee3, softKnee6, hardKnee6, false);
            AddCompressor(ref dspRegisterMap, RallarexSystemChannelLayout.RightTopChannelNumber, RallarexSystemChannelLayout.TopModel, rallarexPowers, softKnee3, hardKnee3, softKnee6, hardKnee6, false);
            AddCompressor(ref dspRegisterMap, RallarexSystemChannelLayout.LeftRearChannelNumber, RallarexSystemChannelLayout.RearModel, rallarexPowers, softKnee3, hardKnee3, softKnee6, hardKnee6, false);
            AddCompressor(ref dspRegisterMap, RallarexSystemChannelLayout.RightRearChannelNumber, RallarexSystemChannelLayout.RearModel, rallarexPowers, softKnee3, hardKnee3, softKnee6, hardKnee6, false);

            // A sub assigned to channel 1 uses Sub1Model; any other number, 2 or an unassigned
            // value, picks Sub2Model, and AddCompressor then drops the unassigned case.
            if (RallarexSystemChannelLayout.LeftSubChannelNumber == 1)
            {
                AddCompressor(ref dspRegisterMap, RallarexSystemChannelLayout.LeftSubChannelNumber, RallarexSystemChannelLayout.Sub1Model, rallarexPowers, softKnee3, hardKnee3, softKnee6, hardKnee6, true);
            }
            else
            {
                AddCompressor(ref dspRegisterMap, RallarexSystemChannelLayout.LeftSubChannelNumber, RallarexSystemChannelLayout.Sub2Model, rallarexPowers, softKnee3, hardKnee3, softKnee6, hardKnee6, true);
            }
            if (RallarexSystemChannelLayout.RightSubChannelNumber == 1)
            {
                AddCompressor(ref dspRegisterMap, RallarexSystemChannelLayout.RightSubChannelNumber, RallarexSystemChannelLayout.Sub1Model, rallarexPowers, softKnee3, hardKnee3, softKnee6, hardKnee6, true);
            }
            else
            {
                AddCompressor(ref dspRegisterMap, RallarexSystemChannelLayout.RightSubChannelNumber, RallarexSystemChannelLayout.Sub2Model, rallarexPowers, softKnee3, hardKnee3, softKnee6, hardKnee6, true);
            }
            if (RallarexSystemChannelLayout.CenterSubChannelNumber == 1)
            {
                AddCompressor(ref dspRegisterMap, RallarexSystemChannelLayout.CenterSubChannelNumber, RallarexSystemChannelLayout.Sub1Model, rallarexPowers, softKnee3, hardKnee3, softKnee6, hardKnee6, true);
            }
            else
            {
                AddCompressor(ref dspRegisterMap, RallarexSystemChannelLayout.CenterSubChannelNumber, RallarexSystemChannelLayout.Sub2Model, rallarexPowers, softKnee3, hardKnee3, softKnee6, hardKnee6, true);
            }
            if (RallarexSystemChannelLayout.RearSubChannelNumber == 1)
            {
                AddCompressor(ref dspRegisterMap, RallarexSystemChannelLayout.RearSubChannelNumber, RallarexSystemChannelLayout.Sub1Model, rallarexPowers, softKnee3, hardKnee3, softKnee6, hardKnee6, true);
            }
            else
            {
                AddCompressor(ref dspRegisterMap, RallarexSystemChannelLayout.RearSubChannelNumber, RallarexSystemChannelLayout.Sub2Model, rallarexPowers, softKnee3, hardKnee3, softKnee6, hardKnee6, true);
            }

            // Each entry of the map that CompactList returns becomes exactly one write task below.
            ConcurrentDictionary<ushort, List<byte>> compactedMap = CompactList(dspRegisterMap);

            foreach (var register in compactedMap)
            {

                // The packet carries the entry's start address and its byte list as one device
                // write.
                var workPacket = CreateWorkPacket(DeviceCommand.Write, register.Key, register.Value);

                // ExecuteWrite is the callback the task runs with the packet.
                var task = new UpdateTask("Update Compressors", "Update Compressors", workPacket, ExecuteWrite)
                {
                    OnError = () =>
                    {
                        // A failed write only publishes an OperationFailedEvent through the event
                        // broker; the loop has already queued every task before any of them runs.
                        EventBroker.Publish(new OperationFailedEvent { FailureMessage = "An error occurred while writing to RALLAREX.  If this error persists, please contact customer support." }, this);
                    }
                };

                dataGroup.Add(task);
            }
            var progress = new UpdateTaskGroupProgress(dataGroup);
            // Owning the window by the wizard view keeps it in front of the wizard.
            var progressWindow = new ProgressWindow(progress) { Owner = _wizardView };
            // ShowDialog blocks until the window closes, so this method returns only after the
            // progress window is dismissed.
            progressWindow.ShowDialog();
        }
        /// <summary>
        /// Adds one channel's compressor registers to a byte map. The threshold comes from the
        /// speaker model's data, and the knee module depends on the channel number.
        /// </summary>
        public void AddCompressor(ref ConcurrentDictionary<ushort, List<byte>> dspRegisterMap, int channelNumber, string speakerModel, string[] rallarexPowers, PowerModule softKnee3, PowerModule hardKnee3, PowerModule softKnee6, PowerModule hardKnee6, bool isSub)
        {
            // Channel numbers below 1 mean the output is not assigned, and nothing is added for
            // it.
            if (channelNumber < 1)
            {
                return;
            }
            var speakerObject = GetSpeakerModel(speakerModel);
            // Only sub models set a threshold; any model whose IsSub is false keeps 0, which later
            // gives ThresholdGainDB 0.
            double rallarexThresholdAttempt = 0;
            // The branch follows the model's own IsSub flag. For a sub, channel numbers above 2
            // take the 100w threshold, and channels 1 and 2 take the 300w one.
            if (speakerObject.IsSub)
            {
                if (channelNumber > 2)
                {
                    rallarexThresholdAttempt = speakerObject.CompressorThreshold100w;
                }
                else
                {
                    rallarexThresholdAttempt = speakerObject.CompressorThreshold300w;
                }
            }
            List<BaseParameter> parameterList;
            // Channels 1 and 2 are written through the soft-knee module fetched as "sft6". Every
            // higher channel uses the hard-knee module fetched as "hrd3". The other two modules
            // are passed in but not used here.
            if (channelNumber < 3)
            {
                // A negative threshold is stored as its positive size: -6 gives ThresholdGainDB 6.
                // Zero or a positive threshold gives 0.
                if (rallarexThresholdAttempt < 0)
                {
                    softKnee6.ThresholdGainDB = -rallarexThresholdAttempt;
                }
                else
                {
                    softKnee6.ThresholdGainDB = 0;
                }
                parameterList = softKnee6.GetParameterList(channelNumber);
            }
            else
            {
                if (rallarexThresholdAttempt < 0)
                {
                    hardKnee3.ThresholdGainDB = -rallarexThresholdAttempt;
                }
                else
                {
                    hardKnee3.ThresholdGainDB = 0;
                }
                parameterList = hardKnee3.GetParameterList(channelNumber);
            }
            // A single one-slot array is reused for each parameter; only the converted result is
            // kept in the map.
            string[] data = new string[1];
            foreach (var param in parameterList)
            {
                data[0] = param.Data;
                // The address is cast to ushort, so any address above 65535 would wrap. TryAdd
                // leaves an entry already at that address in place, so the first channel to claim
                // a register keeps it.
                dspRegisterMap.TryAdd((ushort)param.Address, DataManager.ConvertHextoBytes(data));
            }
        }

        /// <summary>
        /// Same threshold and knee selection as the byte overload, but each register keeps its hex
        /// text instead of converted bytes.
        /// </summary>
        public void AddCompressor(ref ConcurrentDictionary<ushort, List<string>> dspRegisterMap, int channelNumber, string speakerModel, string[] rallarexPowers, PowerModule softKnee3, PowerModule hardKnee3, PowerModule softKnee6, PowerModule hardKnee6, bool isSub)
        {
            if (channelNumber < 1)
            {
                return;
            }
            var speakerObject = GetSpeakerModel(speakerModel);
            double rallarexThresholdAttempt = 0;
            if (speakerObject.IsSub)
            {
                if (channelNumber > 2)
                {
                    rallarexThresholdAttempt = speakerObject.CompressorThreshold100w;
                }
                else
                {
                    rallarexThresholdAttempt = speakerObject.CompressorThreshold300w;
                }
            }
            List<BaseParameter> parameterList;
            if (channelNumber < 3)
            {
                if (rallarexThresholdAttempt < 0)
                {
                    softKnee6.ThresholdGainDB = -rallarexThresholdAttempt;
                }
                else
                {
                    softKnee6.ThresholdGainDB = 0;
                }
                parameterList = softKnee6.GetParameterList(channelNumber);
            }
            else
            {
                if (rallarexThresholdAttempt < 0)
                {
                    hardKnee3.ThresholdGainDB = -rallarexThresholdAttempt;
                }
                else
                {
                    hardKnee3.ThresholdGainDB = 0;
                }
                parameterList = hardKnee3.GetParameterList(channelNumber);
            }
            List<string> data;
            foreach (var param in parameterList)
            {
                // A new list per parameter keeps each map entry separate; reusing one list would
                // leave every entry holding the last parameter's data.
                data = new List<string>();
                data.Add(param.Data);
                dspRegisterMap.TryAdd((ushort)param.Address, data);
            }
        }

        /// <summary>
        /// Builds delay and level values for every channel and merges them into the given parameter
        /// RAM image instead of writing to the device. The sub trims are applied directly to the
        /// RAM image before the rest of the map is merged.
        /// </summary>
        public void WriteDelayAndLevelsToFlash(ref BaseParameterRAM parameterRam)
        {
            // The delay template is read from the Delay folder under the library root; its
            // Milliseconds value is overwritten per channel later.
            string filePathToNoDelayFile = RALBEVAN.RENNEDOR.Library_Objects.Library.RootPath() + "\\Delay\\NoDelay.pml";
            Delay delay = null;
            // Deserialize fills the local through the ref argument, so delay is whatever the file
            // produced when this returns.
            Delay.Deserialize(ref delay, filePathToNoDelayFile);
            ConcurrentDictionary<ushort, List<string>> dspRegisterMap = new ConcurrentDictionary<ushort, List<string>>();

            // The farthest speaker is the reference for delays: it gets 0 ms, and nearer speakers
            // get positive delays.
            double reference = FindLargestDistance();
            // The average listening distance is the reference for level: a speaker at exactly this
            // distance gets no distance correction.
            double referenceSPL = RallarexSystemChannelLayout.AverageDistanceToChair;


            // Full-range channels get both a delay and a level; the overload chosen here stores
            // hex strings.
            AddDelayAndGain(ref dspRegisterMap, delay, RallarexSystemChannelLayout.LeftChannelNumber, reference, referenceSPL, RallarexSystemChannelLayout.DistanceToLeftSpeaker, RallarexSystemChannelLayout.LeftModel, false);
            AddDelayAndGain(ref dspRegisterMap, delay, RallarexSystemChannelLayout.RightChannelNumber, reference, referenceSPL, RallarexSystemChannelLayout.DistanceToRightSpeaker, RallarexSystemChannelLayout.RightModel, false);
            AddDelayAndGain(ref dspRegisterMap, delay, RallarexSystemChannelLayout.CenterChannelNumber, reference, referenceSPL, RallarexSystemChannelLayout.DistanceToCenterSpeaker, RallarexSystemChannelLayout.CenterModel, false);
            AddDelayAndGain(ref dspRegisterMap, delay, RallarexSystemChannelLayout.LeftTopChannelNumber, reference, referenceSPL, RallarexSystemChannelLayout.DistanceToLeftTopSpeaker, RallarexSystemChannelLayout.TopModel, false);
            AddDelayAndGain(ref dspRegisterMap, delay, RallarexSystemChannelLayout.RightTopChannelNumber, reference, referenceSPL, RallarexSystemChannelLayout.DistanceToRightTopSpeaker, RallarexSystemChannelLayout.TopModel, false);
            AddDelayAndGain(ref dspRegisterMap, delay, RallarexSystemChannelLayout.LeftSideChannelNumber, reference, referenceSPL, RallarexSystemChannelLayout.DistanceToLeftSideSpeaker, RallarexSystemChannelLayout.SideModel, false);
            AddDelayAndGain(ref dspRegisterMap, delay, RallarexSystemChannelLayout.RightSideChannelNumber, reference, referenceSPL, RallarexSystemChannelLayout.DistanceToRightSideSpeaker, RallarexSystemChannelLayout.SideModel, false);
            AddDelayAndGain(ref dspRegisterMap, delay, RallarexSystemChannelLayout.LeftRearChannelNumber, reference, referenceSPL, RallarexSystemChannelLayout.DistanceToLeftRearSpeaker, RallarexSystemChannelLayout.RearModel, false);
            AddDelayAndGain(ref dspRegisterMap, delay, RallarexSystemChannelLayout.RightRearChannelNumber, reference, referenceSPL, RallarexSystemChannelLayout.DistanceToRightRearSpeaker, RallarexSystemChannelLayout.RearModel, false);

            // Subs are visited rear, left, right and then center here, which differs from the
            // compressor order. Because TryAdd keeps the first value, this order decides which sub
            // wins if two subs share addresses.
            if (RallarexSystemChannelLayout.RearSubChannelNumber == 1)
            {
                // Passing true makes AddDelayAndGain add only the delay for a sub; its level comes
                // from the trims below.
                AddDelayAndGain(ref dspRegisterMap, delay, RallarexSystemChannelLayout.RearSubChannelNumber, reference, referenceSPL, RallarexSystemChannelLayout.DistanceToRearSubSpeaker, RallarexSystemChannelLayout.Sub1Model, true);
            }
            else
            {
                AddDelayAndGain(ref dspRegisterMap, delay, RallarexSystemChannelLayout.RearSubChannelNumber, reference, referenceSPL, RallarexSystemChannelLayout.DistanceToRearSubSpeaker, RallarexSystemChannelLayout.Sub2Model, true);
            }

            if (RallarexSystemChannelLayout.LeftSubChannelNumber == 1)
            {
                AddDelayAndGain(ref dspRegisterMap, delay, RallarexSystemChannelLayout.LeftSubChannelNumber, reference, referenceSPL, RallarexSystemChannelLayout.DistanceToLeftSubSpeaker, RallarexSystemChannelLayout.Sub1Model, true);
            }
            else
            {
                AddDelayAndGain(ref dspRegisterMap, delay, RallarexSystemChannelLayout.LeftSubChannelNumber, reference, referenceSPL, RallarexSystemChannelLayout.DistanceToLeftSubSpeaker, RallarexSystemChannelLayout.Sub2Model, true);
            }

            if (RallarexSystemChannelLayout.RightSubChannelNumber == 1)
            {
                AddDelayAndGain(ref dspRegisterMap, delay, RallarexSystemChannelLayout.RightSubChannelNumber, reference, referenceSPL, RallarexSystemChannelLayout.DistanceToRightSubSpeaker, RallarexSystemChannelLayout.Sub1Model, true);
            }
            else
            {
                AddDelayAndGain(ref dspRegisterMap, delay, RallarexSystemChannelLayout.RightSubChannelNumber, reference, referenceSPL, RallarexSystemChannelLayout.DistanceToRightSubSpeaker, RallarexSystemChannelLayout.Sub2Model, true);
            }

            if (RallarexSystemChannelLayout.CenterSubChannelNumber == 1)
            {
                AddDelayAndGain(ref dspRegisterMap, delay, RallarexSystemChannelLayout.CenterSubChannelNumber, reference, referenceSPL, RallarexSystemChannelLayout.DistanceToCenterSubSpeaker, RallarexSystemChannelLayout.Sub1Model, true);
            }
            else
            {
                AddDelayAndGain(ref dspRegisterMap, delay, RallarexSystemChannelLayout.CenterSubChannelNumber, reference, referenceSPL, RallarexSystemChannelLayout.DistanceToCenterSubSpeaker, RallarexSystemChannelLayout.Sub2Model, true);
            }
            // Each sub group's trim is the shared SubTrim plus that group's offset: SubTrim -3 and
            // offset 1.5 give -1.5.
            double trim1 = RallarexSystemChannelLayout.SubTrim + RallarexSystemChannelLayout.Sub1TrimOffset;
            double trim2 = RallarexSystemChannelLayout.SubTrim + RallarexSystemChannelLayout.Sub2TrimOffset;
            // Both gain objects are built with channel 1. The real target channel is passed to
            // ReplaceParameterRamValues below.
            RallarexChannelGain subGain1 = new RallarexChannelGain(1, trim1); 
            RallarexChannelGain subGain2 = new RallarexChannelGain(1, trim2); 
            // Every sub output whose channel number is 1 receives the first group's trim; several
            // outputs can match.
            if (RallarexSystemChannelLayout.RearSubChannelNumber == 1)
            {
                subGain1.ReplaceParameterRamValues(RallarexSystemChannelLayout.RearSubChannelNumber, ref parameterRam);
            }
            if (RallarexSystemChannelLayout.LeftSubChannelNumber == 1)
            {
                subGain1.ReplaceParameterRamValues(RallarexSystemChannelLayout.LeftSubChannelNumber, ref parameterRam);
            }
            if (RallarexSystemChannelLayout.RightSubChannelNumber == 1)
            {
                subGain1.ReplaceParameterRamValues(RallarexSystemChannelLayout.RightSubChannelNumber, ref parameterRam);
            }
            if (RallarexSystemChannelLayout.CenterSubChannelNumber == 1)
            {
                subGain1.ReplaceParameterRamValues(RallarexSystemChannelLayout.CenterSubChannelNumber, ref parameterRam);
            }

            // The same is done for outputs on channel 2 with the second trim. An output with any
            // other number gets no sub trim.
            if (RallarexSystemChannelLayout.RearSubChannelNumber == 2)
            {
                subGain2.ReplaceParameterRamValues(RallarexSystemChannelLayout.RearSubChannelNumber, ref parameterRam);
            }
            if (RallarexSystemChannelLayout.LeftSubChannelNumber == 2)
            {
                subGain2.ReplaceParameterRamValues(RallarexSystemChannelLayout.LeftSubChannelNumber, ref parameterRam);
            }
            if (RallarexSystemChannelLayout.RightSubChannelNumber == 2)
            {
                subGain2.ReplaceParameterRamValues(RallarexSystemChannelLayout.RightSubChannelNumber, ref parameterRam);
            }
            if (RallarexSystemChannelLayout.CenterSubChannelNumber == 2)
            {
                subGain2.ReplaceParameterRamValues(RallarexSystemChannelLayout.CenterSubChannelNumber, ref parameterRam);
            }

            // The delay and level map is merged into the RAM image last, after the sub gains have
            // been written into it.
            BaseObject.ReplaceParams(dspRegisterMap, ref parameterRam);
        }
        /// <summary>
        /// Computes the same delays and levels as the flash writer but sends them to the device as
        /// register writes behind a progress window. No sub trim is written on this path.
        /// </summary>
        public void WriteDelayAndLevelsToDsp()
        {
            string filePathToNoDelayFile = RALBEVAN.RENNEDOR.Library_Objects.Library.RootPath() + "\\Delay\\NoDelay.pml";
            Delay delay = null;
            Delay.Deserialize(ref delay, filePathToNoDelayFile);
            UpdateTaskGroup dataGroup = new UpdateTaskGroup("Delay Update");
            // The byte map feeds CompactList and the work packets, as in the compressor writer.
            ConcurrentDictionary<ushort, List<byte>> dspRegisterMap = new ConcurrentDictionary<ushort, List<byte>>();

            // Both reference distances are computed once so that every channel is measured against
            // the same values.
            double reference = FindLargestDistance();
            double referenceSPL = RallarexSystemChannelLayout.AverageDistanceToChair;


            AddDelayAndGain(ref dspRegisterMap, delay, RallarexSystemChannelLayout.LeftChannelNumber, reference, referenceSPL, RallarexSystemChannelLayout.DistanceToLeftSpeaker, RallarexSystemChannelLayout.LeftModel, false);
            AddDelayAndGain(ref dspRegisterMap, delay, RallarexSystemChannelLayout.RightChannelNumber, reference, referenceSPL, RallarexSystemChannelLayout.DistanceToRightSpeaker, RallarexSystemChannelLayout.RightModel, false);
            AddDelayAndGain(ref dspRegisterMap, delay, RallarexSystemChannelLayout.CenterChannelNumber, reference, referenceSPL, RallarexSystemChannelLayout.DistanceToCenterSpeaker, RallarexSystemChannelLayout.CenterModel, false);
            AddDelayAndGain(ref dspRegisterMap, delay, RallarexSystemChannelLayout.LeftTopChannelNumber, reference, referenceSPL, RallarexSystemChannelLayout.DistanceToLeftTopSpeaker, RallarexSystemChannelLayout.TopModel, false);
            AddDelayAndGain(ref dspRegisterMap, delay, RallarexSystemChannelLayout.RightTopChannelNumber, reference, referenceSPL, RallarexSystemChannelLayout.DistanceToRightTopSpeaker, RallarexSystemChannelLayout.TopModel, false);
            AddDelayAndGain(ref dspRegisterMap, delay, RallarexSystemChannelLayout.LeftSideChannelNumber, reference, referenceSPL, RallarexSystemChannelLayout.DistanceToLeftSideSpeaker, RallarexSystemChannelLayout.SideModel, false);
            AddDelayAndGain(ref dspRegisterMap, delay, RallarexSystemChannelLayout.RightSideChannelNumber, reference, referenceSPL, RallarexSystemChannelLayout.DistanceToRightSideSpeaker, RallarexSystemChannelLayout.SideModel, false);
            AddDelayAndGain(ref dspRegisterMap, delay, RallarexSystemChannelLayout.LeftRearChannelNumber, reference, referenceSPL, RallarexSystemChannelLayout.DistanceToLeftRearSpeaker, RallarexSystemChannelLayout.RearModel, false);
            AddDelayAndGain(ref dspRegisterMap, delay, RallarexSystemChannelLayout.RightRearChannelNumber, reference, referenceSPL, RallarexSystemChannelLayout.DistanceToRightRearSpeaker, RallarexSystemChannelLayout.RearModel, false);

            // The sub order and model choice match the flash writer, so both paths keep the same
            // value on shared addresses.
            if (RallarexSystemChannelLayout.RearSubChannelNumber == 1)
            {
                AddDelayAndGain(ref dspRegisterMap, delay, RallarexSystemChannelLayout.RearSubChannelNumber, reference, referenceSPL, RallarexSystemChannelLayout.DistanceToRearSubSpeaker, RallarexSystemChannelLayout.Sub1Model, true);
            }
            else
            {
                AddDelayAndGain(ref dspRegisterMap, delay, RallarexSystemChannelLayout.RearSubChannelNumber, reference, referenceSPL, RallarexSystemChannelLayout.DistanceToRearSubSpeaker, RallarexSystemChannelLayout.Sub2Model, true);
            }

            if (RallarexSystemChannelLayout.LeftSubChannelNumber == 1)
            {
                AddDelayAndGain(ref dspRegisterMap, delay, RallarexSystemChannelLayout.LeftSubChannelNumber, reference, referenceSPL, RallarexSystemChannelLayout.DistanceToLeftSubSpeaker, RallarexSystemChannelLayout.Sub1Model, true);
            }
            else
            {
                AddDelayAndGain(ref dspRegisterMap, delay, RallarexSystemChannelLayout.LeftSubChannelNumber, reference, referenceSPL, RallarexSystemChannelLayout.DistanceToLeftSubSpeaker, RallarexSystemChannelLayout.Sub2Model, true);
            }

            if (RallarexSystemChannelLayout.RightSubChannelNumber == 1)
            {
                AddDelayAndGain(ref dspRegisterMap, delay, RallarexSystemChannelLayout.RightSubChannelNumber, reference, referenceSPL, RallarexSystemChannelLayout.DistanceToRightSubSpeaker, RallarexSystemChannelLayout.Sub1Model, true);
            }
            else
            {
                AddDelayAndGain(ref dspRegisterMap, delay, RallarexSystemChannelLayout.RightSubChannelNumber, reference, referenceSPL, RallarexSystemChannelLayout.DistanceToRightSubSpeaker, RallarexSystemChannelLayout.Sub2Model, true);
            }

            if (RallarexSystemChannelLayout.CenterSubChannelNumber == 1)
            {
                AddDelayAndGain(ref dspRegisterMap, delay, RallarexSystemChannelLayout.CenterSubChannelNumber, reference, referenceSPL, RallarexSystemChannelLayout.DistanceToCenterSubSpeaker, RallarexSystemChannelLayout.Sub1Model, true);
            }
            else
            {
                AddDelayAndGain(ref dspRegisterMap, delay, RallarexSystemChannelLayout.CenterSubChannelNumber, reference, referenceSPL, RallarexSystemChannelLayout.DistanceToCenterSubSpeaker, RallarexSystemChannelLayout.Sub2Model, true);
            }

            // Each compacted entry becomes one write task, as in WriteCompressorToDSP.
            ConcurrentDictionary<ushort, List<byte>> compactedMap = CompactList(dspRegisterMap);

            foreach (var register in compactedMap)
            {

                var workPacket = CreateWorkPacket(DeviceCommand.Write, register.Key, register.Value);

                // The second string is the text the task reports on success.
                var task = new UpdateTask("Update Delay and Level", "Delay and level write complete.", workPacket, ExecuteWrite)
                {
                    OnError = () =>
                    {
                        // On failure the task only publishes the event; the other tasks stay in
                        // the group.
                        EventBroker.Publish(new OperationFailedEvent { FailureMessage = "An error occurred while writing to RALLAREX.  If this error persists, please contact customer support." }, this);
                    }
                };

                dataGroup.Add(task);
            }
            var progress = new UpdateTaskGroupProgress(dataGroup);
            var progressWindow = new ProgressWindow(progress) { Owner = _wizardView };
            // Blocks until the user closes the progress window.
            progressWindow.ShowDialog();
        }

        /// <summary>
        /// Returns the largest DistanceToChair among the thirteen speaker positions. It reads every
        /// position without checking whether that channel is assigned, so an unused position with a
        /// stored distance can still become the reference.
        /// </summary>
        private double FindLargestDistance()
        {
            // Starting at 0 means the result is never negative; if every distance is 0 or less, it
            // returns 0.
            double greatest = 0;
            if (RallarexSystemChannelLayout.DistanceToCenterSpeaker.DistanceToChair > greatest)
            {
                greatest = RallarexSystemChannelLayout.DistanceToCenterSpeaker.DistanceToChair;
            }
            if (RallarexSystemChannelLayout.DistanceToCenterSubSpeaker.DistanceToChair > greatest)
            {
                greatest = RallarexSystemChannelLayout.DistanceToCenterSubSpeaker.DistanceToChair;
            }
            if (RallarexSystemChannelLayout.DistanceToLeftRearSpeaker.DistanceToChair > greatest)
            {
                greatest = RallarexSystemChannelLayout.DistanceToLeftRearSpeaker.DistanceToChair;
            }
            if (RallarexSystemChannelLayout.DistanceToLeftSideSpeaker.DistanceToChair > greatest)
            {
                greatest = RallarexSystemChannelLayout.DistanceToLeftSideSpeaker.DistanceToChair;
            }
            if (RallarexSystemChannelLayout.DistanceToLeftSpeaker.DistanceToChair > greatest)
            {
                greatest = RallarexSystemChannelLayout.DistanceToLeftSpeaker.DistanceToChair;
            }
            if (RallarexSystemChannelLayout.DistanceToLeftSubSpeaker.DistanceToChair > greatest)
            {
                greatest = RallarexSystemChannelLayout.DistanceToLeftSubSpeaker.DistanceToChair;
            }
            if (RallarexSystemChannelLayout.DistanceToLeftTopSpeaker.DistanceToChair > greatest)
            {
                greatest = RallarexSystemChannelLayout.DistanceToLeftTopSpeaker.DistanceToChair;
            }
            if (RallarexSystemChannelLayout.DistanceToRearSubSpeaker.DistanceToChair > greatest)
            {
                greatest = RallarexSystemChannelLayout.DistanceToRearSubSpeaker.DistanceToChair;
            }
            if (RallarexSystemChannelLayout.DistanceToRightRearSpeaker.DistanceToChair > greatest)
            {
                greatest = RallarexSystemChannelLayout.DistanceToRightRearSpeaker.DistanceToChair;
            }
            if (RallarexSystemChannelLayout.DistanceToRightSideSpeaker.DistanceToChair > greatest)
            {
                greatest = RallarexSystemChannelLayout.DistanceToRightSideSpeaker.DistanceToChair;
            }
            if (RallarexSystemChannelLayout.DistanceToRightSpeaker.DistanceToChair > greatest)
            {
                greatest = RallarexSystemChannelLayout.DistanceToRightSpeaker.DistanceToChair;
            }
            if (RallarexSystemChannelLayout.DistanceToRightSubSpeaker.DistanceToChair > greatest)
            {
                greatest = RallarexSystemChannelLayout.DistanceToRightSubSpeaker.DistanceToChair;
            }
            if (RallarexSystemChannelLayout.DistanceToRightTopSpeaker.DistanceToChair > greatest)
            {
                greatest = RallarexSystemChannelLayout.DistanceToRightTopSpeaker.DistanceToChair;
            }
            return greatest;
        }
        /// <summary>
        /// Adds one channel's delay registers and, for a full-range speaker, its level registers to
        /// a byte map. The delay comes from how much closer the speaker is than the reference; the
        /// level comes from the model's sensitivity and its distance from the listening spot.
        /// </summary>
        private void AddDelayAndGain(ref ConcurrentDictionary<ushort, List<byte>> dspRegisterMap, Delay delay, int channelNumber, double referenceDistanceDelay, double referenceDistanceSPL, DistanceToSpeaker distance, string model, bool IsSub)
        {
            // Channel numbers of 0 or below mean unassigned, and nothing is added.
            if (channelNumber > 0)
            {
                // The reference is the largest distance, so this is 0 for the farthest speaker and
                // positive for nearer ones.
                double extraDistance = referenceDistanceDelay - distance.DistanceToChair;


                // Divides the distance difference by 1125 and scales by 1000: a 5-unit difference
                // gives 5 / 1125 × 1000 ≈ 4.44 ms.
                delay.Milliseconds = (extraDistance / 1125.0) * 1000;

                string[] data = new string[1];
                // The shared delay object was just updated, so its parameter list reflects this
                // channel's milliseconds; the next call overwrites the value again.
                List<BaseParameter> parameterList = delay.GetParameterList(channelNumber);
                foreach (var param in parameterList)
                {
                    data[0] = param.Data;
                    // The first value stored at an address is kept, so an earlier channel's delay
                    // is not replaced here.
                    dspRegisterMap.TryAdd((ushort)param.Address, DataManager.ConvertHextoBytes(data));
                }
                // If the setting is missing or not a number, the normalization stays 92; the
                // reassignment is needed because a failed TryParse sets the out value to 0.
                double normalizationValue = 92;
                if (!double.TryParse(GetSetting("sensitivityNormlization"), out normalizationValue))
                {
                    normalizationValue = 92;
                }

                List<BaseObject> rallarexLevelBaseObjectList = null;

                // Subs get only the delay above; no level registers are added for them here.
                if (!IsSub)
                {
                    double factor = 0;
                    // A failed parse leaves factor 0, so the fallback 0.67 is assigned explicitly.
                    // The string overload falls back to 0.8 instead.
                    if (!double.TryParse(GetSetting("levelAdjustmentFactor"), out factor))
                    {
                        factor = 0.67;
                    }

                    var speakerModel = GetSpeakerModel(model);
                    // A model rated 89 against a normalization of 92 gives 3.
                    double voltageVariance = normalizationValue - speakerModel.Sensitivity;
                    // The factor scales only the log term. Distance 12 against a reference of 6
                    // gives 20 × log10(2) ≈ 6.02; times 0.67 that is ≈ 4.03, so spl ≈ 7.03. A
                    // distance equal to the reference adds 0. A distance of 0 makes Math.Log10
                    // return negative infinity.
                    double spl = voltageVariance + (20 * Math.Log10(distance.DistanceToChair / referenceDistanceSPL)) * factor;
                    RallarexChannelGain rallarexLevel = new RallarexChannelGain(channelNumber, spl);

                    // IsChannelBrided decides between GetBaseObjectListBriged and
                    // GetBaseObjectList; both lists are walked the same way below.
                    if (IsChannelBrided(channelNumber))
                    {
                        rallarexLevelBaseObjectList = rallarexLevel.GetBaseObjectListBriged();
                    }
                    else
                    {
                        rallarexLevelBaseObjectList = rallarexLevel.GetBaseObjectList();
                    }
                    foreach (BaseObject obj in rallarexLevelBaseObjectList)
                    {
                        // Channel numbers start at 1 while ChannelAddress is indexed from 0, so
                        // channel 3 reads element 2.
                        var address = (ushort)obj.ChannelAddress[channelNumber - 1];
                        // Each object's hex data is converted to bytes before it is stored under
                        // that address.
                        var data1 = DataManager.ConvertHextoBytes(obj.Data);
                        dspRegisterMap.TryAdd(address, data1);
                    }

                }
            }

        }

        /// <summary>
        /// String-map twin of the method above, used by the flash writer; the math matches except
        /// for the level factor fallback.
        /// </summary>
        private void AddDelayAndGain(ref ConcurrentDictionary<ushort, List<string>> dspRegisterMap, Delay delay, int channelNumber, double referenceDistanceDelay, double referenceDistanceSPL, DistanceToSpeaker distance, string model, bool IsSub)
        {
            if (channelNumber > 0)
            {
                double extraDistance = referenceDistanceDelay - distance.DistanceToChair;


                // Same conversion as the byte overload: a 5-unit shortfall from the reference
                // gives about 4.44 ms.
                delay.Milliseconds = (extraDistance / 1125.0) * 1000;

                // The list is filled in place for each parameter and then copied. Without the copy
                // every entry would share one list and end up holding the last parameter's data.
                List<string> data = new List<string>();
                data.Add("");
                List<BaseParameter> parameterList = delay.GetParameterList(channelNumber);
                foreach (var param in parameterList)
                {
                    data[0] = param.Data;
                    dspRegisterMap.TryAdd((ushort)param.Address, new List<string>(data));
                }
                double normalizationValue = 92;
                // The fallback is reassigned because a failed TryParse sets normalizationValue to
                // 0.
                if (!double.TryParse(GetSetting("sensitivityNormlization"), out normalizationValue))
                {
                    normalizationValue = 92;
                }

                List<BaseObject> rallarexLevelBaseObjectList = null;

                if (!IsSub)
                {
                    double factor = 0;
                    if (!double.TryParse(GetSetting("levelAdjustmentFactor"), out factor))
                    {
                        // This path falls back to 0.8, so with the setting absent, flash and
                        // device writes give different levels for the same layout.
                        factor = 0.8;
                    }

                    var speakerModel = GetSpeakerModel(model);

                    double voltageVariance  = normalizationValue - speakerModel.Sensitivity;
                    // Example with the 0.8 fallback: sensitivity 89, normalization 92, distance
                    // 12, reference 6 give 3 + 6.02 × 0.8 ≈ 7.82.
                    double spl = voltageVariance + (20 * Math.Log10(distance.DistanceToChair / referenceDistanceSPL)) * factor;
                    RallarexChannelGain rallarexLevel = new RallarexChannelGain(channelNumber, spl);

                    if (IsChannelBrided(channelNumber))
                    {
                        rallarexLevelBaseObjectList = rallarexLevel.GetBaseObjectListBriged();
                    }
                    else
                    {
                        rallarexLevelBaseObjectList = rallarexLevel.GetBaseObjectList();
                    }
                    foreach (BaseObject obj in rallarexLevelBaseObjectList)
                    {
                        // The 1-based channel number picks the 0-based address for that channel.
                        var address = (ushort)obj.ChannelAddress[channelNumber - 1];
                        // ToList builds a new list per object, so entries never share storage;
                        // TryAdd keeps the first value at an address.
                        dspRegisterMap.TryAdd(address, obj.Data.ToList<string>());
                    }

                }
            }

        }
        #endregion
    }
}
