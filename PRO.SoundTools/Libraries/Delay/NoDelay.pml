<?xml version="1.0" encoding="utf-8"?>
<Delay xmlns="RALBEVAN.RENNEDOR_Library_Creator.LibraryEntriesRALLAREX.Delay">
  <Name>NoDelay</Name>
  <DelayObject>
    <Size>1</Size>
    <ChannelAddressName>
      <string>MOD_INSTALLER_CONTROLS_INSTALLERDELAY1_DELAYAMT_ADDR</string>
      <string>MOD_INSTALLER_CONTROLS_INSTALLERDELAY2_DELAYAMT_ADDR</string>
      <string>MOD_INSTALLER_CONTROLS_INSTALLERDELAY3_DELAYAMT_ADDR</string>
      <string>MOD_INSTALLER_CONTROLS_INSTALLERDELAY4_DELAYAMT_ADDR</string>
      <string>MOD_INSTALLER_CONTROLS_INSTALLERDELAY5_DELAYAMT_ADDR</string>
      <string>MOD_INSTALLER_CONTROLS_INSTALLERDELAY6_DELAYAMT_ADDR</string>
      <string>MOD_INSTALLER_CONTROLS_INSTALLERDELAY7_DELAYAMT_ADDR</string>
      <string>MOD_INSTALLER_CONTROLS_INSTALLERDELAY8_DELAYAMT_ADDR</string>
    </ChannelAddressName>
    <ParameterList>
      <BaseParameter><Data>0x00, 0x00, 0x00, 0x00, </Data></BaseParameter>
    </ParameterList>
  </DelayObject>
</Delay>
