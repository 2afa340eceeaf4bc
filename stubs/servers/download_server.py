#!/usr/bin/env python3
"""Stands in for the speaker-library download server http://downloads.example/ToolsLibraries/
(Library.Init / Library.UpdateLibrary in RALBEVAN.RENNEDOR.Library_Objects). At start it copies PRO.SoundTools/Libraries/LibraryVersion.pml
and zips the whole library tree into the file that version file names (ZipFileName), then serves both
on 127.0.0.1:80 with Python's http.server."""
import functools, http.server, os, sys, xml.etree.ElementTree as ET, zipfile

repo = os.path.abspath(os.path.join(os.path.dirname(__file__), "..", ".."))
library = os.path.join(repo, "PRO.SoundTools", "Libraries")
root = sys.argv[1] if len(sys.argv) > 1 else "/tmp/soundtools-downloads"
served = os.path.join(root, "ToolsLibraries")
os.makedirs(served, exist_ok=True)

version = os.path.join(library, "LibraryVersion.pml")
with open(version, "rb") as f:
    data = f.read()
with open(os.path.join(served, "LibraryVersion.pml"), "wb") as f:
    f.write(data)
zip_name = next(e.text for e in ET.fromstring(data) if e.tag.endswith("}ZipFileName"))
with zipfile.ZipFile(os.path.join(served, zip_name), "w", zipfile.ZIP_DEFLATED) as z:
    for folder, _, files in os.walk(library):
        for name in sorted(files):
            path = os.path.join(folder, name)
            z.write(path, os.path.relpath(path, library))

handler = functools.partial(http.server.SimpleHTTPRequestHandler, directory=root)
http.server.ThreadingHTTPServer(("127.0.0.1", 80), handler).serve_forever()
