<?xml version="1.0" encoding="utf-8"?>
<PowerModule xmlns="RALBEVAN.RENNEDOR_Library_Creator.LibraryEntriesRALLAREX.PowerModule">
  <PowerModuleThresholdGain>
    <Size>1</Size>
    <ChannelAddressName>
      <string>MOD_POWER_MODULE_CONTROLS_COMPRESSOR1THRESHOLD_GAINALGNS145X17GAIN_ADDR</string>
      <string>MOD_POWER_MODULE_CONTROLS_COMPRESSOR2THRESHOLD_GAINALGNS145X18GAIN_ADDR</string>
      <string>MOD_POWER_MODULE_CONTROLS_COMPRESSOR3THRESHOLD_GAINALGNS145X20GAIN_ADDR</string>
      <string>MOD_POWER_MODULE_CONTROLS_COMPRESSOR4THRESHOLD_GAINALGNS145X21GAIN_ADDR</string>
      <string>MOD_POWER_MODULE_CONTROLS_COMPRESSOR5THRESHOLD_GAINALGNS145X22GAIN_ADDR</string>
      <string>MOD_POWER_MODULE_CONTROLS_COMPRESSOR6THRESHOLD_GAINALGNS145X23GAIN_ADDR</string>
      <string>MOD_POWER_MODULE_CONTROLS_COMPRESSOR7THRESHOLD_GAINALGNS145X24GAIN_ADDR</string>
      <string>MOD_POWER_MODULE_CONTROLS_COMPRESSOR8THRESHOLD_GAINALGNS145X25GAIN_ADDR</string>
    </ChannelAddressName>
    <ParameterList>
      <BaseParameter><Data>0x01, 0x00, 0x00, 0x00, </Data></BaseParameter>
    </ParameterList>
  </PowerModuleThresholdGain>
  <PowerModuleCompressor>
    <Size>53</Size>
    <ChannelAddressName>
      <string>MOD_POWER_MODULE_CONTROLS_COMPRESSOR1_ALG0_STDRMSCOMPRESSOREXTDETS300ALG1POINTS0_ADDR</string>
      <string>MOD_POWER_MODULE_CONTROLS_COMPRESSOR2_ALG0_STDRMSCOMPRESSOREXTDETS300ALG2POINTS0_ADDR</string>
      <string>MOD_POWER_MODULE_CONTROLS_COMPRESSOR3_ALG0_MULTICHANRMSNOPOSTGAINS300FULLRANGE9POINTS0_ADDR</string>
      <string>MOD_POWER_MODULE_CONTROLS_COMPRESSOR4_ALG0_MULTICHANRMSNOPOSTGAINS300FULLRANGE10POINTS0_ADDR</string>
      <string>MOD_POWER_MODULE_CONTROLS_COMPRESSOR5_ALG0_MULTICHANRMSNOPOSTGAINS300FULLRANGE11POINTS0_ADDR</string>
      <string>MOD_POWER_MODULE_CONTROLS_COMPRESSOR6_ALG0_MULTICHANRMSNOPOSTGAINS300FULLRANGE12POINTS0_ADDR</string>
      <string>MOD_POWER_MODULE_CONTROLS_COMPRESSOR7_ALG0_MULTICHANRMSNOPOSTGAINS300FULLRANGE13POINTS0_ADDR</string>
      <string>MOD_POWER_MODULE_CONTROLS_COMPRESSOR8_ALG0_MULTICHANRMSNOPOSTGAINS300FULLRANGE14POINTS0_ADDR</string>
    </ChannelAddressName>
    <ParameterList>
      <BaseParameter><Data>0x01, 0x00, 0x00, 0x00, </Data></BaseParameter>
      <BaseParameter><Data>0x01, 0x00, 0x00, 0x00, </Data></BaseParameter>
      <BaseParameter><Data>0x01, 0x00, 0x00, 0x00, </Data></BaseParameter>
      <BaseParameter><Data>0x01, 0x00, 0x00, 0x00, </Data></BaseParameter>
      <BaseParameter><Data>0x01, 0x00, 0x00, 0x00, </Data></BaseParameter>
      <BaseParameter><Data>0x01, 0x00, 0x00, 0x00, </Data></BaseParameter>
      <BaseParameter><Data>0x01, 0x00, 0x00, 0x00, </Data></BaseParameter>
      <BaseParameter><Data>0x01, 0x00, 0x00, 0x00, </Data></BaseParameter>
      <BaseParameter><Data>0x01, 0x00, 0x00, 0x00, </Data></BaseParameter>
      <BaseParameter><Data>0x01, 0x00, 0x00, 0x00, </Data></BaseParameter>
      <BaseParameter><Data>0x01, 0x00, 0x00, 0x00, </Data></BaseParameter>
      <BaseParameter><Data>0x01, 0x00, 0x00, 0x00, </Data></BaseParameter>
      <BaseParameter><Data>0x01, 0x00, 0x00, 0x00, </Data></BaseParameter>
      <BaseParameter><Data>0x01, 0x00, 0x00, 0x00, </Data></BaseParameter>
      <BaseParameter><Data>0x01, 0x00, 0x00, 0x00, </Data></BaseParameter>
      <BaseParameter><Data>0x01, 0x00, 0x00, 0x00, </Data></BaseParameter>
      <BaseParameter><Data>0x01, 0x00, 0x00, 0x00, </Data></BaseParameter>
      <BaseParameter><Data>0x01, 0x00, 0x00, 0x00, </Data></BaseParameter>
      <BaseParameter><Data>0x01, 0x00, 0x00, 0x00, </Data></BaseParameter>
      <BaseParameter><Data>0x01, 0x00, 0x00, 0x00, </Data></BaseParameter>
      <BaseParameter><Data>0x01, 0x00, 0x00, 0x00, </Data></BaseParameter>
      <BaseParameter><Data>0x01, 0x00, 0x00, 0x00, </Data></BaseParameter>
      <BaseParameter><Data>0x01, 0x00, 0x00, 0x00, </Data></BaseParameter>
      <BaseParameter><Data>0x01, 0x00, 0x00, 0x00, </Data></BaseParameter>
      <BaseParameter><Data>0x01, 0x00, 0x00, 0x00, </Data></BaseParameter>
      <BaseParameter><Data>0x01, 0x00, 0x00, 0x00, </Data></BaseParameter>
      <BaseParameter><Data>0x01, 0x00, 0x00, 0x00, </Data></BaseParameter>
      <BaseParameter><Data>0x01, 0x00, 0x00, 0x00, </Data></BaseParameter>
      <BaseParameter><Data>0x01, 0x00, 0x00, 0x00, </Data></BaseParameter>
      <BaseParameter><Data>0x01, 0x00, 0x00, 0x00, </Data></BaseParameter>
      <BaseParameter><Data>0x01, 0x00, 0x00, 0x00, </Data></BaseParameter>
      <BaseParameter><Data>0x01, 0x00, 0x00, 0x00, </Data></BaseParameter>
      <BaseParameter><Data>0x01, 0x00, 0x00, 0x00, </Data></BaseParameter>
      <BaseParameter><Data>0x01, 0x00, 0x00, 0x00, </Data></BaseParameter>
      <BaseParameter><Data>0x01, 0x00, 0x00, 0x00, </Data></BaseParameter>
      <BaseParameter><Data>0x01, 0x00, 0x00, 0x00, </Data></BaseParameter>
      <BaseParameter><Data>0x01, 0x00, 0x00, 0x00, </Data></BaseParameter>
      <BaseParameter><Data>0x01, 0x00, 0x00, 0x00, </Data></BaseParameter>
      <BaseParameter><Data>0x01, 0x00, 0x00, 0x00, </Data></BaseParameter>
      <BaseParameter><Data>0x01, 0x00, 0x00, 0x00, </Data></BaseParameter>
      <BaseParameter><Data>0x01, 0x00, 0x00, 0x00, </Data></BaseParameter>
      <BaseParameter><Data>0x01, 0x00, 0x00, 0x00, </Data></BaseParameter>
      <BaseParameter><Data>0x01, 0x00, 0x00, 0x00, </Data></BaseParameter>
      <BaseParameter><Data>0x01, 0x00, 0x00, 0x00, </Data></BaseParameter>
      <BaseParameter><Data>0x01, 0x00, 0x00, 0x00, </Data></BaseParameter>
      <BaseParameter><Data>0x01, 0x00, 0x00, 0x00, </Data></BaseParameter>
      <BaseParameter><Data>0x01, 0x00, 0x00, 0x00, </Data></BaseParameter>
      <BaseParameter><Data>0x01, 0x00, 0x00, 0x00, </Data></BaseParameter>
      <BaseParameter><Data>0x01, 0x00, 0x00, 0x00, </Data></BaseParameter>
      <BaseParameter><Data>0x01, 0x00, 0x00, 0x00, </Data></BaseParameter>
      <BaseParameter><Data>0x01, 0x00, 0x00, 0x00, </Data></BaseParameter>
      <BaseParameter><Data>0x01, 0x00, 0x00, 0x00, </Data></BaseParameter>
      <BaseParameter><Data>0x01, 0x00, 0x00, 0x00, </Data></BaseParameter>
    </ParameterList>
  </PowerModuleCompressor>
  <PowerModuleEQ>
    <Size>10</Size>
    <ChannelAddressName>
      <string>MOD_POWER_MODULE_CONTROLS_POWEREQ1_ALG0_STAGE0_B2_ADDR</string>
      <string>MOD_POWER_MODULE_CONTROLS_POWEREQ2_ALG0_STAGE0_B2_ADDR</string>
      <string>MOD_POWER_MODULE_CONTROLS_POWEREQ3_ALG0_STAGE0_B2_ADDR</string>
      <string>MOD_POWER_MODULE_CONTROLS_POWEREQ4_ALG0_STAGE0_B2_ADDR</string>
      <string>MOD_POWER_MODULE_CONTROLS_POWEREQ5_ALG0_STAGE0_B2_ADDR</string>
      <string>MOD_POWER_MODULE_CONTROLS_POWEREQ6_ALG0_STAGE0_B2_ADDR</string>
      <string>MOD_POWER_MODULE_CONTROLS_POWEREQ7_ALG0_STAGE0_B2_ADDR</string>
      <string>MOD_POWER_MODULE_CONTROLS_POWEREQ8_ALG0_STAGE0_B2_ADDR</string>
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
  </PowerModuleEQ>
  <Version>1</Version>
  <Name>hd6</Name>
  <ShortName>hd6</ShortName>
</PowerModule>
