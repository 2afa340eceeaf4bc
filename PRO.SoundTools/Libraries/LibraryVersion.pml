<?xml version="1.0" encoding="utf-8"?>
<LibraryVersionInformation xmlns="RALBEVAN.RENNEDOR_Library_Creator.LibraryEntries.LibraryVersionInformation">
  <DatePublished>2024-01-15T00:00:00</DatePublished>
  <ZipFileName>Libraries.zml</ZipFileName>
  <Version>1.0</Version>
</LibraryVersionInformation>
