/*
 * Declares the adapter operations the protocol manager drives: WriteToPort sends a request, and
 * each PollDeviceForData call may raise DataAvailable, which the manager treats as a reply chunk;
 * a poll that raises nothing counts as silence.
 */
using System;
using System.Collections.Generic;
using RALBEVAN.Events;

namespace RALBEVAN.Communication
{
    /// <summary>
    /// The adapter as the program and the protocol manager use it; FTDI232 implements it.
    /// </summary>
    public interface IUSBDevice
    {
        List<string> DeviceList { get; }
        void ScanForAmplifiers();
        USBDevice DeviceInfo { get; }
        bool ConnectToAmplifier(string description);
        bool IsPortOpened { get; }
        /// <summary>
        /// The manager passes true for its FlashWrites commands and a no-op onEvent, and gives up
        /// on the request without reading when this returns false.
        /// </summary>
        bool WriteToPort(byte[] dataToWrite, bool isFlashWrite, Action<int> onEvent);
        event EventHandler<ProgressEventArg> ProgressChange;
        event EventHandler<USBDataAvailableEventArg> DataAvailable;
        /// <summary>
        /// The manager calls this in a loop under its lock, ending after 50 polls in a row raise no
        /// DataAvailable.
        /// </summary>
        void PollDeviceForData();
        event EventHandler<StatusMessageEventArg> StatusMessage;
        void DisconnectFromAmplifier();
        void Log(string message, bool sysLog = false);
    }
}
