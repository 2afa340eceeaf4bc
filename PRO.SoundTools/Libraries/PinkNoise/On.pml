<?xml version="1.0" encoding="utf-8"?>
<PinkNoise xmlns="RALBEVAN.RENNEDOR_Library_Creator.LibraryEntriesRALLAREX.PinkNoise">
  <Name>On</Name>
  <PinkNoiseObject>
    <Size>1</Size>
    <ChannelAddressName>
      <string>MOD_SIGNAL_SOURCES_WHITENOISE_ENABLENOISE_ADDR</string>
      <string>MOD_SIGNAL_SOURCES_WHITENOISE_ENABLENOISE_ADDR</string>
      <string>MOD_SIGNAL_SOURCES_WHITENOISE_ENABLENOISE_ADDR</string>
      <string>MOD_SIGNAL_SOURCES_WHITENOISE_ENABLENOISE_ADDR</string>
      <string>MOD_SIGNAL_SOURCES_WHITENOISE_ENABLENOISE_ADDR</string>
      <string>MOD_SIGNAL_SOURCES_WHITENOISE_ENABLENOISE_ADDR</string>
      <string>MOD_SIGNAL_SOURCES_WHITENOISE_ENABLENOISE_ADDR</string>
      <string>MOD_SIGNAL_SOURCES_WHITENOISE_ENABLENOISE_ADDR</string>
    </ChannelAddressName>
    <ParameterList>
      <BaseParameter><Data>0x01, 0x00, 0x00, 0x00, </Data></BaseParameter>
    </ParameterList>
  </PinkNoiseObject>
  <NoiseTrimObject>
    <Size>2</Size>
    <ChannelAddressName>
      <string>MOD_SIGNAL_SOURCES_PINKFLLTER_ALG0_PINKFALGS3001INPUTGAIN_ADDR</string>
      <string>MOD_SIGNAL_SOURCES_PINKFLLTER_ALG0_PINKFALGS3001INPUTGAIN_ADDR</string>
      <string>MOD_SIGNAL_SOURCES_PINKFLLTER_ALG0_PINKFALGS3001INPUTGAIN_ADDR</string>
      <string>MOD_SIGNAL_SOURCES_PINKFLLTER_ALG0_PINKFALGS3001INPUTGAIN_ADDR</string>
      <string>MOD_SIGNAL_SOURCES_PINKFLLTER_ALG0_PINKFALGS3001INPUTGAIN_ADDR</string>
      <string>MOD_SIGNAL_SOURCES_PINKFLLTER_ALG0_PINKFALGS3001INPUTGAIN_ADDR</string>
      <string>MOD_SIGNAL_SOURCES_PINKFLLTER_ALG0_PINKFALGS3001INPUTGAIN_ADDR</string>
      <string>MOD_SIGNAL_SOURCES_PINKFLLTER_ALG0_PINKFALGS3001INPUTGAIN_ADDR</string>
    </ChannelAddressName>
    <ParameterList>
      <BaseParameter><Data>0x01, 0x00, 0x00, 0x00, </Data></BaseParameter>
      <BaseParameter><Data>0x01, 0x00, 0x00, 0x00, </Data></BaseParameter>
    </ParameterList>
  </NoiseTrimObject>
</PinkNoise>
