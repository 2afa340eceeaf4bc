namespace RALBEVAN.Devices
{
    /// <summary>
    /// Request codes, followed by the reply codes a header's Command is compared with. Requests and
    /// replies share one code space, so each reply here has the value of its DeviceResponse twin.
    /// </summary>
    public enum DeviceCommand
    {
        GetFirmwareVersion = 0x01,
        ReadDeviceConfiguration = 0x02,
        ReadAmpBridgeConfiguration = 0x03,
        LcdDisplayStatus = 0x04,
        WriteParameterRam = 0x05,
        WriteDeviceConfiguration = 0x06,
        WriteLCDDisplaySplashImage = 0x07,
        WriteLEDDisplayImage = 0x08,
        WriteDisplayContents = 0x09,
        WriteDSPRegisterMemory = 0x0A,
        ReadDSPRegisterMemory = 0x0B,
        WriteDSPSelfBootMemory = 0x0C,
        QueryBootMemory = 0x0D,
        QueryConfig = 0x0E,
        QueryFirmware = 0x0F,
        CHIP_ANALOG_RESET = 0x10,
        DSPReset = 0x11,
        CHIP_ANALOG_UNRESET = 0x12,
        WriteAmpBridgeConfiguration = 0x13,
        WriteAmpBridgeConfigurationFlash = 0x14,

        // The requests of Features/SystemSetup.
        Write = 0x15,
        WriteRegister = 0x16,
        WriteRAMData = 0x17,
        WriteLargeBlock = 0x18,
        SetDisplay = 0x19,
        LogoImage = 0x1A,
        ConfigurationFixRam = 0x1B,
        ConfigurationFixFlash = 0x1C,
        SetParameterRamConfiguration = 0x1D,
        ReadConfigurationName = 0x1E,
        ReadDeviceStatus = 0x1F,
        ReadDspStatus = 0x20,
        DspReset = 0x21,
        DisplayEnable = 0x22,

        WriteSuccess = DeviceResponse.WriteSuccess,
        DisplayCompletedSuccessfully = DeviceResponse.DisplayCompletedSuccessfully,
        FirmwareInformation = DeviceResponse.FirmwareInformation,
        ConfigurationDescription = DeviceResponse.ConfigurationDescription,
        BridgeConfiguration = DeviceResponse.BridgeConfiguration,
        ACK = DeviceResponse.ACK,
        ResponseStatusGood = DeviceResponse.ResponseStatusGood,
        DeviceStatusActive = DeviceResponse.DeviceStatusActive,
        DataMemoryHeader = DeviceResponse.DataMemoryHeader
    }

    /// <summary>
    /// Reply codes. Comment is the failure reply every expected list includes; its payload is text.
    /// </summary>
    public enum DeviceResponse
    {
        WriteSuccess = 0x80,
        Comment = 0x81,
        InvalidCommand = 0x82,
        DisplayCompletedSuccessfully = 0x83,
        DisplayNotDone = 0x84,
        FirmwareInformation = 0x85,
        ConfigurationDescription = 0x86,
        BridgeConfiguration = 0x87,
        RegisterMemoryInformation = 0x88,
        ConfigXmlStart = 0x89,
        ConfigXmlEnd = 0x8A,
        FirmwareStart = 0x8B,
        FirmwareEnd = 0x8C,
        BootMemoryStart = 0x8D,
        BootMemoryEnd = 0x8E,

        // The replies of Features/SystemSetup. Its writes take ACK after one request and Success
        // after another (Write after both), and its update tasks succeed only on WriteSuccess, so
        // its success replies are other names of the replies beside them.
        ACK = WriteSuccess,
        Success = WriteSuccess,
        ResponseStatusGood = WriteSuccess,
        DeviceStatusActive = DisplayCompletedSuccessfully,
        DeviceStatusStandby = DisplayNotDone,
        DataMemoryHeader = ConfigurationDescription,
        NACK = 0x8F,
        CommandFailed = 0x90,
        InvalidAddress = 0x91,
        CommandTimedOut = 0x92,
        ResponseStatusBad = 0x93,
        ResponseStatusCrcError = 0x94
    }
}
