<?xml version="1.0" encoding="utf-8"?>
<Mute xmlns="RALBEVAN.RENNEDOR_Library_Creator.LibraryEntriesRALLAREX.Mute">
  <Name>Off</Name>
  <MuteObject>
    <Size>1</Size>
    <ChannelAddressName>
      <string>MOD_SPEAKER_CONTROLS_SPEAKERMUTE_ALG0_MUTE0_ADDR</string>
      <string>MOD_SPEAKER_CONTROLS_SPEAKERMUTE_ALG0_MUTE1_ADDR</string>
      <string>MOD_SPEAKER_CONTROLS_SPEAKERMUTE_ALG0_MUTE2_ADDR</string>
      <string>MOD_SPEAKER_CONTROLS_SPEAKERMUTE_ALG0_MUTE3_ADDR</string>
      <string>MOD_SPEAKER_CONTROLS_SPEAKERMUTE_ALG0_MUTE4_ADDR</string>
      <string>MOD_SPEAKER_CONTROLS_SPEAKERMUTE_ALG0_MUTE5_ADDR</string>
      <string>MOD_SPEAKER_CONTROLS_SPEAKERMUTE_ALG0_MUTE6_ADDR</string>
      <string>MOD_SPEAKER_CONTROLS_SPEAKERMUTE_ALG0_MUTE7_ADDR</string>
    </ChannelAddressName>
    <ParameterList>
      <BaseParameter><Data>0x01, 0x00, 0x00, 0x00, </Data></BaseParameter>
    </ParameterList>
  </MuteObject>
</Mute>
