<?xml version="1.0" encoding="utf-8"?>
<InputSelection xmlns="RALBEVAN.RENNEDOR_Library_Creator.LibraryEntriesRALLAREX.InputSelection">
  <Version>1</Version>
  <Name>Input 7</Name>
  <ShortName>IN 7 </ShortName>
  <ID>8</ID>
  <Selection>
    <Size>1</Size>
    <ChannelAddressName>
      <string>MOD__ROUTING_ROUTERCH1_MONOMUXSIGMA300NS1INDEX_ADDR</string>
      <string>MOD__ROUTING_ROUTERCH2_MONOMUXSIGMA300NS2INDEX_ADDR</string>
      <string>MOD__ROUTING_ROUTERCH3_MONOMUXSIGMA300NS3INDEX_ADDR</string>
      <string>MOD__ROUTING_ROUTERCH4_MONOMUXSIGMA300NS4INDEX_ADDR</string>
      <string>MOD__ROUTING_ROUTERCH5_MONOMUXSIGMA300NS5INDEX_ADDR</string>
      <string>MOD__ROUTING_ROUTERCH6_MONOMUXSIGMA300NS6INDEX_ADDR</string>
      <string>MOD__ROUTING_ROUTERCH7_MONOMUXSIGMA300NS7INDEX_ADDR</string>
      <string>MOD__ROUTING_ROUTERCH8_MONOMUXSIGMA300NS8INDEX_ADDR</string>
    </ChannelAddressName>
    <ParameterList>
      <BaseParameter><Data>0x00, 0x00, 0x00, 0x06, </Data></BaseParameter>
    </ParameterList>
  </Selection>
</InputSelection>
