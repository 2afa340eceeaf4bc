<?xml version="1.0" encoding="utf-8"?>
<Speaker xmlns="RALBEVAN.RENNEDOR_Library_Creator.LibraryEntriesRALLAREX.Speaker">
  <Version>1.1</Version>
  <Name>Speaker 3</Name>
  <ModelName>Speaker 3</ModelName>
  <ShortName>SPK 3       </ShortName>
  <ID>3</ID>
  <SpeakerEq>
    <Size>50</Size>
    <ChannelAddressName>
      <string>MOD_SPEAKER_CONTROLS_SPEAKEREQ1_1_ALG0_STAGE0_B2_ADDR</string>
      <string>MOD_SPEAKER_CONTROLS_SPEAKEREQ2_1_ALG0_STAGE0_B2_ADDR</string>
      <string>MOD_SPEAKER_CONTROLS_SPEAKEREQ3_1_ALG0_STAGE0_B2_ADDR</string>
      <string>MOD_SPEAKER_CONTROLS_SPEAKEREQ4_1_ALG0_STAGE0_B2_ADDR</string>
      <string>MOD_SPEAKER_CONTROLS_SPEAKEREQ5_1_ALG0_STAGE0_B2_ADDR</string>
      <string>MOD_SPEAKER_CONTROLS_SPEAKEREQ6_1_ALG0_STAGE0_B2_ADDR</string>
      <string>MOD_SPEAKER_CONTROLS_SPEAKEREQ7_1_ALG0_STAGE0_B2_ADDR</string>
      <string>MOD_SPEAKER_CONTROLS_SPEAKEREQ8_1_ALG0_STAGE0_B2_ADDR</string>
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
  </SpeakerEq>
  <SpeakerEq2>
    <Size>50</Size>
    <ChannelAddressName>
      <string>MOD_SPEAKER_CONTROLS_SPEAKEREQ1_2_ALG0_STAGE0_B2_ADDR</string>
      <string>MOD_SPEAKER_CONTROLS_SPEAKEREQ2_2_ALG0_STAGE0_B2_ADDR</string>
      <string>MOD_SPEAKER_CONTROLS_SPEAKEREQ3_2_ALG0_STAGE0_B2_ADDR</string>
      <string>MOD_SPEAKER_CONTROLS_SPEAKEREQ4_2_ALG0_STAGE0_B2_ADDR</string>
      <string>MOD_SPEAKER_CONTROLS_SPEAKEREQ5_2_ALG0_STAGE0_B2_ADDR</string>
      <string>MOD_SPEAKER_CONTROLS_SPEAKEREQ6_2_ALG0_STAGE0_B2_ADDR</string>
      <string>MOD_SPEAKER_CONTROLS_SPEAKEREQ7_2_ALG0_STAGE0_B2_ADDR</string>
      <string>MOD_SPEAKER_CONTROLS_SPEAKEREQ8_2_ALG0_STAGE0_B2_ADDR</string>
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
  </SpeakerEq2>
  <SpeakerEq3>
    <Size>35</Size>
    <ChannelAddressName>
      <string>MOD_SPEAKER_CONTROLS_SPEAKEREQ1_3_ALG0_STAGE0_B2_ADDR</string>
      <string>MOD_SPEAKER_CONTROLS_SPEAKEREQ2_3_ALG0_STAGE0_B2_ADDR</string>
      <string>MOD_SPEAKER_CONTROLS_SPEAKEREQ3_3_ALG0_STAGE0_B2_ADDR</string>
      <string>MOD_SPEAKER_CONTROLS_SPEAKEREQ4_3_ALG0_STAGE0_B2_ADDR</string>
      <string>MOD_SPEAKER_CONTROLS_SPEAKEREQ5_3_ALG0_STAGE0_B2_ADDR</string>
      <string>MOD_SPEAKER_CONTROLS_SPEAKEREQ6_3_ALG0_STAGE0_B2_ADDR</string>
      <string>MOD_SPEAKER_CONTROLS_SPEAKEREQ7_3_ALG0_STAGE0_B2_ADDR</string>
      <string>MOD_SPEAKER_CONTROLS_SPEAKEREQ8_3_ALG0_STAGE0_B2_ADDR</string>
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
      <BaseParameter><Data>0x00, 0x00, 0x00, 0x00, </Data></BaseParameter>
      <BaseParameter><Data>0x00, 0x00, 0x00, 0x00, </Data></BaseParameter>
      <BaseParameter><Data>0x01, 0x00, 0x00, 0x00, </Data></BaseParameter>
      <BaseParameter><Data>0x00, 0x00, 0x00, 0x00, </Data></BaseParameter>
      <BaseParameter><Data>0x00, 0x00, 0x00, 0x00, </Data></BaseParameter>
    </ParameterList>
  </SpeakerEq3>
  <SpeakerDelay>
    <Size>1</Size>
    <ChannelAddressName>
      <string>MOD_SPEAKER_CONTROLS_SPEAKERDELAY1_DELAYAMT_ADDR</string>
      <string>MOD_SPEAKER_CONTROLS_SPEAKERDELAY2_DELAYAMT_ADDR</string>
      <string>MOD_SPEAKER_CONTROLS_SPEAKERDELAY3_DELAYAMT_ADDR</string>
      <string>MOD_SPEAKER_CONTROLS_SPEAKERDELAY4_DELAYAMT_ADDR</string>
      <string>MOD_SPEAKER_CONTROLS_SPEAKERDELAY5_DELAYAMT_ADDR</string>
      <string>MOD_SPEAKER_CONTROLS_SPEAKERDELAY6_DELAYAMT_ADDR</string>
      <string>MOD_SPEAKER_CONTROLS_SPEAKERDELAY7_DELAYAMT_ADDR</string>
      <string>MOD_SPEAKER_CONTROLS_SPEAKERDELAY8_DELAYAMT_ADDR</string>
    </ChannelAddressName>
    <ParameterList>
      <BaseParameter><Data>0x00, 0x00, 0x00, 0x00, </Data></BaseParameter>
    </ParameterList>
  </SpeakerDelay>
  <SpeakerInvert>
    <Size>1</Size>
    <ChannelAddressName>
      <string>MOD_SPEAKER_CONTROLS_SPEAKERINV1_EQS300INVERT1INVERT_ADDR</string>
      <string>MOD_SPEAKER_CONTROLS_SPEAKERINV2_EQS300INVERT2INVERT_ADDR</string>
      <string>MOD_SPEAKER_CONTROLS_SPEAKERINV3_EQS300INVERT3INVERT_ADDR</string>
      <string>MOD_SPEAKER_CONTROLS_SPEAKERINV4_EQS300INVERT4INVERT_ADDR</string>
      <string>MOD_SPEAKER_CONTROLS_SPEAKERINV5_EQS300INVERT5INVERT_ADDR</string>
      <string>MOD_SPEAKER_CONTROLS_SPEAKERINV6_EQS300INVERT6INVERT_ADDR</string>
      <string>MOD_SPEAKER_CONTROLS_SPEAKERINV7_EQS300INVERT7INVERT_ADDR</string>
      <string>MOD_SPEAKER_CONTROLS_SPEAKERINV8_EQS300INVERT8INVERT_ADDR</string>
    </ChannelAddressName>
    <ParameterList>
      <BaseParameter><Data>0x00, 0x00, 0x00, 0x00, </Data></BaseParameter>
    </ParameterList>
  </SpeakerInvert>
  <SpeakerMute>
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
  </SpeakerMute>
</Speaker>
