/*
 * Builds bass-management register settings from two stored EQ files and the current system channel
 * layout, then either merges them into a parameter RAM image (string values, for flash) or packs
 * runs of consecutive addresses into blocks and writes them to DSP RAM. The DSP and
 * speaker-program writes queue one update task per block, each run through ExecuteWrite, and the
 * call blocks on a modal progress window owned by _wizardView. Static helpers each perform one
 * request/response exchange through a RennedorProtocolManager: a status read, a raw write, a DSP
 * reset and a configuration-name read. Lookups find power modules and older speaker models by
 * name, ignoring case and surrounding spaces.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Text;
using RALLAREX.SoundTools.Design.UserControls;
using RALLAREX.SoundTools.Events;
using RALLAREX.SoundTools.Model;
using RALBEVAN.Devices;
using RALBEVAN.Events;
using RALBEVAN.Framework;
using RALBEVAN.RENNEDOR.Library_Objects;
using RALBEVAN.RENNEDOR.Library_Objects.BaseObjects;
using RALBEVAN.RENNEDOR.Library_Objects.LibraryEntriesRALLAREX;

namespace RALLAREX.SoundTools.Features.SystemSetup {
    public partial class ViewModel {

        /// <summary>
        /// Sorts parameters by address and merges each run of consecutive addresses into one
        /// parameter at the run's first address, joining the Data values with +=. For example,
        /// addresses 10, 11, 12 and 20 give two entries: 10 holding the data of 10..12 in address
        /// order, and 20 holding its own.
        /// </summary>
        private List<BaseParameter> CompactList(List<BaseParameter> paramList) {
            List<BaseParameter> compactParamList = paramList.OrderBy(o => o.Address).ToList();

            List<BaseParameter> retVal = new List<BaseParameter>();
            uint startAddr = 0;
            uint lastAddr = 0;

            BaseParameter newBp = null;

            foreach (BaseParameter bp in compactParamList) {
                // A zero start address means no block is open yet, so the first parameter opens
                // one.
                if (startAddr == 0) {//first pass
                    startAddr = bp.Address;
                    lastAddr = bp.Address;
                    newBp = new BaseParameter();
                    newBp.Address = startAddr;
                    newBp.Data = bp.Data;
                }
                else {
                    // The block grows only when this address is exactly one past the last one
                    // taken; any gap or repeated address closes the block.
                    if(lastAddr+1 == bp.Address) {
                        newBp.Data += bp.Data;
                        lastAddr = bp.Address;
                    }
                    else {
                        // The finished block is stored before a new one starts at the current
                        // address.
                        retVal.Add(newBp);
                        startAddr = bp.Address;
                        lastAddr = bp.Address;
                        newBp = new BaseParameter();
                        newBp.Address = startAddr;
                        newBp.Data = bp.Data;
                    }
                }
            }
            // The loop never stores the block still open at the end, so it is added here.
            retVal.Add(newBp);


            return retVal;
        }

        /// <summary>
        /// Maps each surface-correction parameter to a one-element value list keyed by its address
        /// and merges that map into the caller's parameter RAM, which is passed by ref.
        /// </summary>
        public void WriteCompensationToFlash(ref BaseParameterRAM parameterRam) {
            List<BaseParameter> paramList = new List<BaseParameter>();
            paramList = GetSurfaceCorrectionList();


            ConcurrentDictionary<ushort, List<string>> cdRegisterMap = new ConcurrentDictionary<ushort, List<string>>();

            foreach (BaseParameter bp in paramList) {
                // The cast keeps only the low 16 bits of the address, and TryAdd keeps the first
                // value when two parameters land on the same key.
                cdRegisterMap.TryAdd((ushort)(bp.Address), new List<string> { (bp.Data) });
            }

            BaseObject.ReplaceParams(cdRegisterMap, ref parameterRam);
        }

        /// <summary>
        /// Builds the string-valued bass-management map and merges it into the caller's parameter
        /// RAM; no device write happens here.
        /// </summary>
        public void WriteBassManagementToFlash(ref BaseParameterRAM parameterRam) {
            UpdateTaskGroup taskGroup = new UpdateTaskGroup("Bass Management Update");

            ConcurrentDictionary<ushort, List<string>> cdRegisterMap = GetBassManagementRegisterMap();

            BaseObject.ReplaceParams(cdRegisterMap, ref parameterRam);
        }

        /// <summary>
        /// Returns the string-valued register map for all eight EQ slots. With at least one
        /// subwoofer in the layout, each speaker position gets a bass-management EQ and sub route,
        /// and every slot left unmarked in usedEQMap is disabled and routed with fixed values. With
        /// no subwoofer, all eight slots get the disable EQ and a fixed route table.
        /// GetBassManagementRegisterMapByte repeats this logic for byte values, so a change to one
        /// must be copied to the other.
        /// </summary>
        private ConcurrentDictionary<ushort, List<string>> GetBassManagementRegisterMap() {
            ConcurrentDictionary<ushort, List<string>> bassManagementRegisterMap = new ConcurrentDictionary<ushort, List<string>>();

            // Both EQ files are found under the library root's BassManagementEQ folder, named by
            // settings that are trimmed first.
            string bmFilePath80 = Library.RootPath() + @"\BassManagementEQ\" + GetSetting("bassManDefault80hzFile").Trim();
            string bmFilePathDisable = Library.RootPath() + @"\BassManagementEQ\" + GetSetting("bassManDisableFile").Trim();

            BassManagementEQ bm80 = BassManagementEQ.Deserialize(bmFilePath80);
            BassManagementEQ bmDisable = BassManagementEQ.Deserialize(bmFilePathDisable);
            // A second object loaded from the same 80 Hz file is passed as the default EQ argument
            // to each position.
            BassManagementEQ bmDefault = BassManagementEQ.Deserialize(bmFilePath80);

            // This test reads the layout's sub flags, while the channel numbers below come from
            // the view model's own HasSub1 and HasSub2.
            if (RallarexSystemChannelLayout.HasSub1 || RallarexSystemChannelLayout.HasSub2) {
                // Tracks slots 1 to 8. It is passed by ref to each position's EQ call, and any key
                // still false after those calls is treated as unused by the loop below.
                Dictionary<int, bool> usedEQMap = new Dictionary<int, bool>();
                usedEQMap.Add(1, false);
                usedEQMap.Add(2, false);
                usedEQMap.Add(3, false);
                usedEQMap.Add(4, false);
                usedEQMap.Add(5, false);
                usedEQMap.Add(6, false);
                usedEQMap.Add(7, false);
                usedEQMap.Add(8, false);


                // Nine positions are handled in this order. The left and right top, rear and side
                // channels each share one model.
                AddEQBasseMamagement(ref bassManagementRegisterMap, bm80, RallarexSystemChannelLayout.CenterChannelNumber, RallarexSystemChannelLayout.CenterModel, bmDefault, ref usedEQMap);
                AddEQBasseMamagement(ref bassManagementRegisterMap, bm80, RallarexSystemChannelLayout.LeftChannelNumber, RallarexSystemChannelLayout.LeftModel, bmDefault, ref usedEQMap);
                AddEQBasseMamagement(ref bassManagementRegisterMap, bm80, RallarexSystemChannelLayout.RightChannelNumber, RallarexSystemChannelLayout.RightModel, bmDefault, ref usedEQMap);
                AddEQBasseMamagement(ref bassManagementRegisterMap, bm80, RallarexSystemChannelLayout.LeftTopChannelNumber, RallarexSystemChannelLayout.TopModel, bmDefault, ref usedEQMap);
                AddEQBasseMamagement(ref bassManagementRegisterMap, bm80, RallarexSystemChannelLayout.RightTopChannelNumber, RallarexSystemChannelLayout.TopModel, bmDefault, ref usedEQMap);
                AddEQBasseMamagement(ref bassManagementRegisterMap, bm80, RallarexSystemChannelLayout.LeftRearChannelNumber, RallarexSystemChannelLayout.RearModel, bmDefault, ref usedEQMap);
                AddEQBasseMamagement(ref bassManagementRegisterMap, bm80, RallarexSystemChannelLayout.RightRearChannelNumber, RallarexSystemChannelLayout.RearModel, bmDefault, ref usedEQMap);
                AddEQBasseMamagement(ref bassManagementRegisterMap, bm80, RallarexSystemChannelLayout.LeftSideChannelNumber, RallarexSystemChannelLayout.SideModel, bmDefault, ref usedEQMap);
                AddEQBasseMamagement(ref bassManagementRegisterMap, bm80, RallarexSystemChannelLayout.RightSideChannelNumber, RallarexSystemChannelLayout.SideModel, bmDefault, ref usedEQMap);

                // A sub number stays 0 when that sub is absent; otherwise it is 1 or 2, and these
                // values are passed to every position's route.
                int sub1ChannelNumber = 0;
                int sub2ChannelNumber = 0;
                if (HasSub1) {
                    sub1ChannelNumber = 1;
                }
                if (HasSub2) {
                    sub2ChannelNumber = 2;
                }
                AddSubRoute(ref bassManagementRegisterMap, RallarexSystemChannelLayout.CenterChannelNumber, sub1ChannelNumber, sub2ChannelNumber, RallarexSystemChannelLayout.CenterModel, RallarexSystemChannelLayout.Sub1Model, RallarexSystemChannelLayout.Sub2Model, true);
                AddSubRoute(ref bassManagementRegisterMap, RallarexSystemChannelLayout.LeftChannelNumber, sub1ChannelNumber, sub2ChannelNumber, RallarexSystemChannelLayout.LeftModel, RallarexSystemChannelLayout.Sub1Model, RallarexSystemChannelLayout.Sub2Model, true);
                AddSubRoute(ref bassManagementRegisterMap, RallarexSystemChannelLayout.RightChannelNumber, sub1ChannelNumber, sub2ChannelNumber, RallarexSystemChannelLayout.RightModel, RallarexSystemChannelLayout.Sub1Model, RallarexSystemChannelLayout.Sub2Model, true);
                AddSubRoute(ref bassManagementRegisterMap, RallarexSystemChannelLayout.LeftTopChannelNumber, sub1ChannelNumber, sub2ChannelNumber, RallarexSystemChannelLayout.TopModel, RallarexSystemChannelLayout.Sub1Model, RallarexSystemChannelLayout.Sub2Model, true);
                AddSubRoute(ref bassManagementRegisterMap, RallarexSystemChannelLayout.RightTopChannelNumber, sub1ChannelNumber, sub2ChannelNumber, RallarexSystemChannelLayout.TopModel, RallarexSystemChannelLayout.Sub1Model, RallarexSystemChannelLayout.Sub2Model, true);
                AddSubRoute(ref bassManagementRegisterMap, RallarexSystemChannelLayout.LeftRearChannelNumber, sub1ChannelNumber, sub2ChannelNumber, RallarexSystemChannelLayout.RearModel, RallarexSystemChannelLayout.Sub1Model, RallarexSystemChannelLayout.Sub2Model, true);
                AddSubRoute(ref bassManagementRegisterMap, RallarexSystemChannelLayout.RightRearChannelNumber, sub1ChannelNumber, sub2ChannelNumber, RallarexSystemChannelLayout.RearModel, RallarexSystemChannelLayout.Sub1Model, RallarexSystemChannelLayout.Sub2Model, true);
                AddSubRoute(ref bassManagementRegisterMap, RallarexSystemChannelLayout.LeftSideChannelNumber, sub1ChannelNumber, sub2ChannelNumber, RallarexSystemChannelLayout.SideModel, RallarexSystemChannelLayout.Sub1Model, RallarexSystemChannelLayout.Sub2Model, true);
                AddSubRoute(ref bassManagementRegisterMap, RallarexSystemChannelLayout.RightSideChannelNumber, sub1ChannelNumber, sub2ChannelNumber, RallarexSystemChannelLayout.SideModel, RallarexSystemChannelLayout.Sub1Model, RallarexSystemChannelLayout.Sub2Model, true);


                // Slots no position claimed get the disable EQ and a route with the fixed
                // arguments 2, 2 and the flag false.
                foreach (KeyValuePair<int, bool> pair in usedEQMap) {
                    if (!pair.Value) {
                        AddEQBasseMamagementDisable(ref bassManagementRegisterMap, bmDisable, pair.Key);
                        AddSubRoute(ref bassManagementRegisterMap, pair.Key, 2, 2, "", "", "", false);
                    }

                }

                // Without a second sub, slots 1 and 3 to 8 get the fixed 2, 2 route again, written
                // after the position routes; slot 2 is left out.
                if (!RallarexSystemChannelLayout.HasSub2) {
                    AddSubRoute(ref bassManagementRegisterMap, 1, 2, 2, "", "", "", false);
                    AddSubRoute(ref bassManagementRegisterMap, 3, 2, 2, "", "", "", false);
                    AddSubRoute(ref bassManagementRegisterMap, 4, 2, 2, "", "", "", false);
                    AddSubRoute(ref bassManagementRegisterMap, 5, 2, 2, "", "", "", false);
                    AddSubRoute(ref bassManagementRegisterMap, 6, 2, 2, "", "", "", false);
                    AddSubRoute(ref bassManagementRegisterMap, 7, 2, 2, "", "", "", false);
                    AddSubRoute(ref bassManagementRegisterMap, 8, 2, 2, "", "", "", false);
                }

            }
            else {
                // With no subwoofer, every slot gets the disable EQ, and the routes follow a fixed
                // table: slot 1 gets 2, 2, slot 2 gets 1, 1, and slots 3 to 8 get 1, 2.
                AddEQBasseMamagementDisable(ref bassManagementRegisterMap, bmDisable, 1);
                AddEQBasseMamagementDisable(ref bassManagementRegisterMap, bmDisable, 2);
                AddEQBasseMamagementDisable(ref bassManagementRegisterMap, bmDisable, 3);
                AddEQBasseMamagementDisable(ref bassManagementRegisterMap, bmDisable, 4);
                AddEQBasseMamagementDisable(ref bassManagementRegisterMap, bmDisable, 5);
                AddEQBasseMamagementDisable(ref bassManagementRegisterMap, bmDisable, 6);
                AddEQBasseMamagementDisable(ref bassManagementRegisterMap, bmDisable, 7);
                AddEQBasseMamagementDisable(ref bassManagementRegisterMap, bmDisable, 8);

                AddSubRoute(ref bassManagementRegisterMap, 1, 2, 2, "", "", "", false);
                AddSubRoute(ref bassManagementRegisterMap, 2, 1, 1, "", "", "", false);
                AddSubRoute(ref bassManagementRegisterMap, 3, 1, 2, "", "", "", false);
                AddSubRoute(ref bassManagementRegisterMap, 4, 1, 2, "", "", "", false);
                AddSubRoute(ref bassManagementRegisterMap, 5, 1, 2, "", "", "", false);
                AddSubRoute(ref bassManagementRegisterMap, 6, 1, 2, "", "", "", false);
                AddSubRoute(ref bassManagementRegisterMap, 7, 1, 2, "", "", "", false);
                AddSubRoute(ref bassManagementRegisterMap, 8, 1, 2, "", "", "", false);
            }

            return bassManagementRegisterMap;
        }

        /// <summary>
        /// Byte-valued twin of GetBassManagementRegisterMap, calling the byte overloads of the same
        /// helpers with the same branches, order and fixed routes. Its result feeds the DSP RAM
        /// write.
        /// </summary>
        private ConcurrentDictionary<ushort, List<byte>> GetBassManagementRegisterMapByte() {

            string bmFilePath80 = Library.RootPath() + @"\BassManagementEQ\" + GetSetting("bassManDefault80hzFile").Trim();
            string bmFilePathDisable = Library.RootPath() + @"\BassManagementEQ\" + GetSetting("bassManDisableFile").Trim();

            BassManagementEQ bm80 = BassManagementEQ.Deserialize(bmFilePath80);
            BassManagementEQ bmDisable = BassManagementEQ.Deserialize(bmFilePathDisable);
            BassManagementEQ bmDefault = BassManagementEQ.Deserialize(bmFilePath80);

            ConcurrentDictionary<ushort, List<byte>> bassManagementRegisterMap = new ConcurrentDictionary<ushort, List<byte>>();


            if (RallarexSystemChannelLayout.HasSub1 || RallarexSystemChannelLayout.HasSub2) {
                Dictionary<int, bool> usedEQMap = new Dictionary<int, bool>();
                usedEQMap.Add(1, false);
                usedEQMap.Add(2, false);
                usedEQMap.Add(3, false);
                usedEQMap.Add(4, false);
                usedEQMap.Add(5, false);
                usedEQMap.Add(6, false);
                usedEQMap.Add(7, false);
                usedEQMap.Add(8, false);


                AddEQBasseMamagement(ref bassManagementRegisterMap, bm80, RallarexSystemChannelLayout.CenterChannelNumber, RallarexSystemChannelLayout.CenterModel, bmDefault, ref usedEQMap);
                AddEQBasseMamagement(ref bassManagementRegisterMap, bm80, RallarexSystemChannelLayout.LeftChannelNumber, RallarexSystemChannelLayout.LeftModel, bmDefault, ref usedEQMap);
                AddEQBasseMamagement(ref bassManagementRegisterMap, bm80, RallarexSystemChannelLayout.RightChannelNumber, RallarexSystemChannelLayout.RightModel, bmDefault, ref usedEQMap);
                AddEQBasseMamagement(ref bassManagementRegisterMap, bm80, RallarexSystemChannelLayout.LeftTopChannelNumber, RallarexSystemChannelLayout.TopModel, bmDefault, ref usedEQMap);
                AddEQBasseMamagement(ref bassManagementRegisterMap, bm80, RallarexSystemChannelLayout.RightTopChannelNumber, RallarexSystemChannelLayout.TopModel, bmDefault, ref usedEQMap);
                AddEQBasseMamagement(ref bassManagementRegisterMap, bm80, RallarexSystemChannelLayout.LeftRearChannelNumber, RallarexSystemChannelLayout.RearModel, bmDefault, ref usedEQMap);
                AddEQBasseMamagement(ref bassManagementRegisterMap, bm80, RallarexSystemChannelLayout.RightRearChannelNumber, RallarexSystemChannelLayout.RearModel, bmDefault, ref usedEQMap);
                AddEQBasseMamagement(ref bassManagementRegisterMap, bm80, RallarexSystemChannelLayout.LeftSideChannelNumber, RallarexSystemChannelLayout.SideModel, bmDefault, ref usedEQMap);
                AddEQBasseMamagement(ref bassManagementRegisterMap, bm80, RallarexSystemChannelLayout.RightSideChannelNumber, RallarexSystemChannelLayout.SideModel, bmDefault, ref usedEQMap);

                int sub1ChannelNumber = 0;
                int sub2ChannelNumber = 0;
                if (HasSub1) {
                    sub1ChannelNumber = 1;
                }
                if (HasSub2) {
                    sub2ChannelNumber = 2;
                }
                AddSubRoute(ref bassManagementRegisterMap, RallarexSystemChannelLayout.CenterChannelNumber, sub1ChannelNumber, sub2ChannelNumber, RallarexSystemChannelLayout.CenterModel, RallarexSystemChannelLayout.Sub1Model, RallarexSystemChannelLayout.Sub2Model, true);
                AddSubRoute(ref bassManagementRegisterMap, RallarexSystemChannelLayout.LeftChannelNumber, sub1ChannelNumber, sub2ChannelNumber, RallarexSystemChannelLayout.LeftModel, RallarexSystemChannelLayout.Sub1Model, RallarexSystemChannelLayout.Sub2Model, true);
                AddSubRoute(ref bassManagementRegisterMap, RallarexSystemChannelLayout.RightChannelNumber, sub1ChannelNumber, sub2ChannelNumber, RallarexSystemChannelLayout.RightModel, RallarexSystemChannelLayout.Sub1Model, RallarexSystemChannelLayout.Sub2Model, true);
                AddSubRoute(ref bassManagementRegisterMap, RallarexSystemChannelLayout.LeftTopChannelNumber, sub1ChannelNumber, sub2ChannelNumber, RallarexSystemChannelLayout.TopModel, RallarexSystemChannelLayout.Sub1Model, RallarexSystemChannelLayout.Sub2Model, true);
                AddSubRoute(ref bassManagementRegisterMap, RallarexSystemChannelLayout.RightTopChannelNumber, sub1ChannelNumber, sub2ChannelNumber, RallarexSystemChannelLayout.TopModel, RallarexSystemChannelLayout.Sub1Model, RallarexSystemChannelLayout.Sub2Model, true);
                AddSubRoute(ref bassManagementRegisterMap, RallarexSystemChannelLayout.LeftRearChannelNumber, sub1ChannelNumber, sub2ChannelNumber, RallarexSystemChannelLayout.RearModel, RallarexSystemChannelLayout.Sub1Model, RallarexSystemChannelLayout.Sub2Model, true);
                AddSubRoute(ref bassManagementRegisterMap, RallarexSystemChannelLayout.RightRearChannelNumber, sub1ChannelNumber, sub2ChannelNumber, RallarexSystemChannelLayout.RearModel, RallarexSystemChannelLayout.Sub1Model, RallarexSystemChannelLayout.Sub2Model, true);
                AddSubRoute(ref bassManagementRegisterMap, RallarexSystemChannelLayout.LeftSideChannelNumber, sub1ChannelNumber, sub2ChannelNumber, RallarexSystemChannelLayout.SideModel, RallarexSystemChannelLayout.Sub1Model, RallarexSystemChannelLayout.Sub2Model, true);
                AddSubRoute(ref bassManagementRegisterMap, RallarexSystemChannelLayout.RightSideChannelNumber, sub1ChannelNumber, sub2ChannelNumber, RallarexSystemChannelLayout.SideModel, RallarexSystemChannelLayout.Sub1Model, RallarexSystemChannelLayout.Sub2Model, true);


                foreach (KeyValuePair<int, bool> pair in usedEQMap) {
                    if (!pair.Value) {
                        AddEQBasseMamagementDisable(ref bassManagementRegisterMap, bmDisable, pair.Key);
                        AddSubRoute(ref bassManagementRegisterMap, pair.Key, 2, 2, "", "", "", false);
                    }

                }

                if (!RallarexSystemChannelLayout.HasSub2) {
                    AddSubRoute(ref bassManagementRegisterMap, 1, 2, 2, "", "", "", false);
                    AddSubRoute(ref bassManagementRegisterMap, 3, 2, 2, "", "", "", false);
                    AddSubRoute(ref bassManagementRegisterMap, 4, 2, 2, "", "", "", false);
                    AddSubRoute(ref bassManagementRegisterMap, 5, 2, 2, "", "", "", false);
                    AddSubRoute(ref bassManagementRegisterMap, 6, 2, 2, "", "", "", false);
                    AddSubRoute(ref bassManagementRegisterMap, 7, 2, 2, "", "", "", false);
                    AddSubRoute(ref bassManagementRegisterMap, 8, 2, 2, "", "", "", false);
                }

            }
            else {
                AddEQBasseMamagementDisable(ref bassManagementRegisterMap, bmDisable, 1);
                AddEQBasseMamagementDisable(ref bassManagementRegisterMap, bmDisable, 2);
                AddEQBasseMamagementDisable(ref bassManagementRegisterMap, bmDisable, 3);
                AddEQBasseMamagementDisable(ref bassManagementRegisterMap, bmDisable, 4);
                AddEQBasseMamagementDisable(ref bassManagementRegisterMap, bmDisable, 5);
                AddEQBasseMamagementDisable(ref bassManagementRegisterMap, bmDisable, 6);
                AddEQBasseMamagementDisable(ref bassManagementRegisterMap, bmDisable, 7);
                AddEQBasseMamagementDisable(ref bassManagementRegisterMap, bmDisable, 8);

                AddSubRoute(ref bassManagementRegisterMap, 1, 2, 2, "", "", "", false);
                AddSubRoute(ref bassManagementRegisterMap, 2, 1, 1, "", "", "", false);
                AddSubRoute(ref bassManagementRegisterMap, 3, 1, 2, "", "", "", false);
                AddSubRoute(ref bassManagementRegisterMap, 4, 1, 2, "", "", "", false);
                AddSubRoute(ref bassManagementRegisterMap, 5, 1, 2, "", "", "", false);
                AddSubRoute(ref bassManagementRegisterMap, 6, 1, 2, "", "", "", false);
                AddSubRoute(ref bassManagementRegisterMap, 7, 1, 2, "", "", "", false);
                AddSubRoute(ref bassManagementRegisterMap, 8, 1, 2, "", "", "", false);
            }

            return bassManagementRegisterMap;
        }

        /// <summary>
        /// Packs the byte register map into blocks of consecutive addresses and queues one
        /// WriteRAMData task per block, each sent through ExecuteWrite. A failed task publishes
        /// OperationFailedEvent with a support message.
        /// </summary>
        public void WriteBassManagementToDsp() {
            UpdateTaskGroup taskGroup = new UpdateTaskGroup("Bass Management Update");

            // Merging first means one packet per contiguous address block instead of one per
            // register.
            ConcurrentDictionary<ushort, List<byte>> cdRegisterMap = CompactList(GetBassManagementRegisterMapByte());

            foreach (KeyValuePair<ushort, List<byte>> kvp in cdRegisterMap) {
                RennedorWorkPacket workPacket = CreateWorkPacket(DeviceCommand.WriteRAMData, kvp.Key, kvp.Value);
                UpdateTask writeTask = new UpdateTask("Update Bass Managment", "Bass Managment write complete.", workPacket, ExecuteWrite) {
                    OnError = () => EventBroker.Publish(new OperationFailedEvent { FailureMessage = "An error occurred while writing to RALLAREX.  If this error persists, please contact customer support." }, this)
                };
                taskGroup.Add(writeTask);

            }
            // The tasks are only queued above. ShowDialog blocks, so this method returns only
            // after the progress window over the group closes.
            var progress = new UpdateTaskGroupProgress(taskGroup);
            var progressWindow = new ProgressWindow(progress) {
                Owner = _wizardView
            };
            progressWindow.ShowDialog();
        }

        /// <summary>
        /// Byte-map form of the list merge: keys are taken in ascending order, and each key exactly
        /// one past the previous extends the open block by appending its bytes. For example, 0x100
        /// [a,b], 0x101 [c] and 0x105 [d] give 0x100 → [a,b,c] and 0x105 → [d].
        /// </summary>
        private ConcurrentDictionary<ushort, List<byte>> CompactList(ConcurrentDictionary<ushort, List<byte>> paramList) {
            ConcurrentDictionary<ushort, List<byte>> compactParamList = new ConcurrentDictionary<ushort, List<byte>>(paramList.ToList().OrderBy(o => o.Key));

            ConcurrentDictionary<ushort, List<byte>> retVal = new ConcurrentDictionary<ushort, List<byte>>();
            uint startAddr = 0;
            uint lastAddr = 0;

            ushort newKey = 0;
            List<byte> newVal = null;

            foreach (KeyValuePair<ushort, List<byte>> kvp in compactParamList) {
                // A zero start address marks that no block is open yet.
                if (startAddr == 0) {//first pass
                    startAddr = kvp.Key;
                    lastAddr = kvp.Key;

                    newVal = new List<byte>();
                    newKey = (ushort)startAddr;
                    newVal.AddRange(kvp.Value);
                }
                else {
                    // One address step adds however many bytes that key holds, so a block's byte
                    // count is the sum of its entries' lengths.
                    if (lastAddr + 1 == kvp.Key) {
                        newVal.AddRange(kvp.Value);
                        lastAddr = kvp.Key;
                    }
                    else {
                        // ToList stores a copy, so later appends never reach a block already
                        // saved; TryAdd keeps the first block if a start key repeats.
                        retVal.TryAdd(newKey, newVal.ToList());
                        startAddr = kvp.Key;
                        lastAddr = kvp.Key;
                        newVal = new List<byte>();
                        newKey = (ushort)startAddr;
                        newVal.AddRange(kvp.Value);
                    }
                }

            }
            // Flushes the block still open when the loop ends.
            retVal.TryAdd(newKey, newVal.ToList());


            return retVal;
        }

        /// <summary>
        /// Sends one device-status request and returns true only when the reply's command is
        /// DeviceStatusActive. A standby or bad-status reply, or no reply header at all, gives
        /// false.
        /// </summary>
        public static bool ReadDisplayStatusThread(RennedorProtocolManager protocolManager) {
            var workPacket = new RennedorWorkPacket(DeviceCommand.ReadDeviceStatus);
            // Only these three response types are accepted as the reply.
            List<DeviceResponse> responseFilter = new List<DeviceResponse> { DeviceResponse.DeviceStatusActive, DeviceResponse.DeviceStatusStandby, DeviceResponse.ResponseStatusBad };
            RennedorPacketHeader responseHeader = null;
            List<byte> responseData = null;

            bool retVal = false;

            protocolManager.WriteDeviceAndReadResponse(workPacket, responseFilter, ref responseHeader, ref responseData);
            if (responseHeader != null) {
                retVal = (responseHeader.Command == DeviceCommand.DeviceStatusActive);
            }

            return retVal;
        }

        /// <summary>
        /// Wraps a command in a work packet with no address or payload; WriteBassManagementToDsp
        /// and WriteSpeakerProgram use a three-argument overload instead.
        /// </summary>
        public static RennedorWorkPacket CreateWorkPacket(DeviceCommand deviceCommand) {

            RennedorWorkPacket retVal = new RennedorWorkPacket(deviceCommand);

            return retVal;
        }

        /// <summary>
        /// Sends one packet and returns the reply header, which is null when no matching reply
        /// arrives. The caller must check Command for good, bad or CRC-error status. This is also
        /// the executor passed to each UpdateTask.
        /// </summary>
        public static RennedorPacketHeader ExecuteWrite(RennedorWorkPacket p, RennedorProtocolManager protocolManager) {
            List<DeviceResponse> responseFilter = new List<DeviceResponse> { DeviceResponse.ResponseStatusGood, DeviceResponse.ResponseStatusBad, DeviceResponse.ResponseStatusCrcError };
            RennedorPacketHeader responseHeader = null;
            List<byte> responseData = null;

            protocolManager.WriteDeviceAndReadResponse(p, responseFilter, ref responseHeader, ref responseData);


            return responseHeader;
        }

        /// <summary>
        /// Resets the DSP, waits 100 ms, then reads the DSP status; a good status gives true and a
        /// success message. Afterwards it waits 4 s and enables the display whatever the outcome,
        /// so the calling thread blocks for at least 4.1 s plus the round trips.
        /// </summary>
        public static bool ResetDSPThread(RennedorProtocolManager protocolManager, out string statusMessage) {

            //RALLAREX resetDsp command
            RennedorWorkPacket resetDspWorkPacket = CreateWorkPacket(DeviceCommand.DspReset);
            // The reset reply is not checked; success is judged only from the status read that
            // follows.
            ExecuteWrite(resetDspWorkPacket, protocolManager);

            bool retVal = false;
            // This message stays when no status header comes back, while a header other than good
            // gives the error message.
            statusMessage = "Failed ResetDSPThread.";

            System.Threading.Thread.Sleep(100);

            RennedorWorkPacket getDspStatusWorkPacket = new RennedorWorkPacket(DeviceCommand.ReadDspStatus);
            List<DeviceResponse> responseFilter = new List<DeviceResponse> { DeviceResponse.ResponseStatusGood, DeviceResponse.ResponseStatusBad };
            RennedorPacketHeader responseHeader = null;
            List<byte> responseData = null;
            protocolManager.WriteDeviceAndReadResponse(getDspStatusWorkPacket, responseFilter, ref responseHeader, ref responseData);

            if (responseHeader != null) {
                if (responseHeader.Command == DeviceCommand.ResponseStatusGood) {
                    statusMessage = "RALLAREX DSP reset.";
                    retVal = true;
                }
                else {
                    statusMessage = "Error: Failed to reset RALLAREX DSP!";
                }
            }

            System.Threading.Thread.Sleep(4000);

            // Display enable is sent on both success and failure. Its reply does not change the
            // result.
            RennedorWorkPacket enableDisplay = CreateWorkPacket(DeviceCommand.DisplayEnable);
            responseHeader = ExecuteWrite(enableDisplay, protocolManager);

            return retVal;
        }

        /// <summary>
        /// Requests the configuration name and returns it decoded as UTF-8 only when the reply is a
        /// DataMemoryHeader with at least one data byte; every other outcome returns null.
        /// </summary>
        public static string ReadConfigurationThread(RennedorProtocolManager protocolManager) {
            RennedorWorkPacket workPacket = new RennedorWorkPacket(DeviceCommand.ReadConfigurationName);
            List<byte> responseData = null;
            string configName = null;
            List<DeviceResponse> responseFilter = new List<DeviceResponse> { DeviceResponse.DataMemoryHeader, DeviceResponse.ResponseStatusGood, DeviceResponse.ResponseStatusBad, DeviceResponse.ResponseStatusCrcError };
            RennedorPacketHeader responseHeader = null;

            protocolManager.WriteDeviceAndReadResponse(workPacket, responseFilter, ref responseHeader, ref responseData);
            if (responseHeader != null && responseHeader.Command == DeviceCommand.DataMemoryHeader) {
                if (responseData.Count > 0)
                    configName = System.Text.Encoding.UTF8.GetString(responseData.ToArray());
            }
            return configName;
        }

        /// <summary>
        /// Builds a register name from addressParamPrefix, the destination channel and the source
        /// channel, then resolves it to an address through the library.
        /// </summary>
        private uint GetRouteAddress(int channelFrom, int ChannelTo) {
            // The destination is written as "0" followed by ChannelTo − 1, and the source as
            // channelFrom + 7 padded to at least two digits. For example, channelFrom 2 and
            // ChannelTo 1 give prefix + "0009_ADDR".
            string address = addressParamPrefix + "0" + (ChannelTo - 1).ToString() + string.Format("{0:00}", (channelFrom + 7)) + "_ADDR";

            return Library.NameToAddress(address);
        }

        /// <summary>
        /// Writes each map entry to DSP RAM as its own WriteRAMData task, without merging
        /// addresses, and blocks on a modal progress window until it closes.
        /// </summary>
        public void WriteSpeakerProgram(ConcurrentDictionary<ushort, List<byte>> dspRegisterMap, int channelNumber) {
            // A channel number below 1 makes the call do nothing: no tasks are queued and no
            // window is shown.
            if (channelNumber < 1) return;
            UpdateTaskGroup taskGroup = new UpdateTaskGroup("Update Speaker Program");

            foreach (KeyValuePair<ushort, List<byte>> kvp in dspRegisterMap) {
                RennedorWorkPacket workPacket = CreateWorkPacket(DeviceCommand.WriteRAMData, kvp.Key, kvp.Value);
                UpdateTask task = new UpdateTask("Update Speaker Program", "Speaker Program write complete.", workPacket, ExecuteWrite) {
                    OnError = () => EventBroker.Publish(new OperationFailedEvent { FailureMessage = "An error occurred while writing to RALLAREX.  If this error persists, please contact customer support." }, this)
                };
                taskGroup.Add(task);

            }
            var progress = new UpdateTaskGroupProgress(taskGroup);
            var progressWindow = new ProgressWindow(progress) {
                Owner = _wizardView
            };
            progressWindow.ShowDialog();
        }

        /// <summary>
        /// Returns the first power module whose ShortName matches the argument, ignoring case and
        /// leading or trailing spaces, or null when none matches.
        /// </summary>
        private PowerModule GetSpeakerPowerModule(string powerModule) {

            foreach (PowerModule module in powerModules) {
                if (module.ShortName.Trim().ToUpper() == powerModule.Trim().ToUpper()) {
                    return module;
                }
            }
            return null;
        }

        /// <summary>
        /// Looks up an older speaker entry in four passes: an exact key, then the name plus "LR",
        /// then plus "C", then plus " v1.0". Each pass ignores case and surrounding spaces, and an
        /// earlier pass wins even if a later match comes first in the list. For example, "M1" with
        /// keys "m1c" and "M1LR" returns "M1LR".
        /// </summary>
        private Speaker GetOldSpeakerModel(string speakerModel) {

            foreach (Speaker speaker in this.oldSpeakers) {
                if (speaker.Key.Trim().ToUpper() == speakerModel.Trim().ToUpper()) {
                    return speaker;
                }
            }
            foreach (Speaker speaker in this.oldSpeakers) {
                if (speaker.Key.Trim().ToUpper() == (speakerModel.Trim() + "LR").ToUpper()) {
                    return speaker;
                }
            }
            foreach (Speaker speaker in this.oldSpeakers) {
                if (speaker.Key.Trim().ToUpper() == (speakerModel.Trim() + "C").ToUpper()) {
                    return speaker;
                }
            }
            foreach (Speaker speaker in this.oldSpeakers) {
                // The input is trimmed before the suffix is added, so the single space inside "
                // v1.0" must appear in the key.
                if (speaker.Key.Trim().ToUpper() == (speakerModel.Trim() + " v1.0").ToUpper()) {
                    return speaker;
                }
            }
            return null;
        }
    }
}
