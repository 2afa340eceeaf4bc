<?xml version="1.0" encoding="utf-8"?>
<Compensation xmlns="RALBEVAN.RENNEDOR_Library_Creator.LibraryEntriesRALLAREX.Compensation">
  <Version>1.1</Version>
  <Name>Custom</Name>
  <ShortName>Custom</ShortName>
  <ID>54</ID>
  <CompensationEQ>
    <Size>10</Size>
    <ChannelAddressName>
      <string>MOD_INSTALLER_CONTROLS_INSTALLEREQ1_ALG0_STAGE0_B2_ADDR</string>
      <string>MOD_INSTALLER_CONTROLS_INSTALLEREQ2_ALG0_STAGE0_B2_ADDR</string>
      <string>MOD_INSTALLER_CONTROLS_INSTALLEREQ3_ALG0_STAGE0_B2_ADDR</string>
      <string>MOD_INSTALLER_CONTROLS_INSTALLEREQ4_ALG0_STAGE0_B2_ADDR</string>
      <string>MOD_INSTALLER_CONTROLS_INSTALLEREQ5_ALG0_STAGE0_B2_ADDR</string>
      <string>MOD_INSTALLER_CONTROLS_INSTALLEREQ6_ALG0_STAGE0_B2_ADDR</string>
      <string>MOD_INSTALLER_CONTROLS_INSTALLEREQ7_ALG0_STAGE0_B2_ADDR</string>
      <string>MOD_INSTALLER_CONTROLS_INSTALLEREQ8_ALG0_STAGE0_B2_ADDR</string>
    </ChannelAddressName>
    <ParameterList>
      <BaseParameter><Data>0x00, 0x00, 0x00, 0x00, </Data></BaseParameter>
      <BaseParameter><Data>0x00, 0x00, 0x00, 0x00, </Data></BaseParameter>
      <BaseParameter><Data>0x01, 0x00, 0x00, 0x00, </Data></BaseParameter>
      <BaseParameter><Data>0x00, 0x00, 0x00, 0x00, </Data></BaseParameter>
      <BaseParameter><Data>0x00, 0x00, 0x00, 0x00, </Data></BaseParameter>
      <BaseParameter><Data>0x00, 0x00, 0x00, 0x00, </Data></BaseParameter>
      <BaseParameter><Data>0x00, 0x00, 0x00, 0x00, </Data></BaseParameter>
      <BaseParameter><Data>0x01, 0x00, 0x00, 0x00, </Data></BaseParameter>
      <BaseParameter><Data>0x00, 0x00, 0x00, 0x00, </Data></BaseParameter>
      <BaseParameter><Data>0x00, 0x00, 0x00, 0x00, </Data></BaseParameter>
    </ParameterList>
  </CompensationEQ>
</Compensation>
