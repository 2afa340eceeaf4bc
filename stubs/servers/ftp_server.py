#!/usr/bin/python3
"""Stands in for the FTP server ftp://ftp.example/ that Library.FtpUploadFile (RALBEVAN.RENNEDOR.Library_Objects) uploads to.
pyftpdlib (Debian's python3-pyftpdlib) on 127.0.0.1:21, one user with the user name and password the
code names; uploads land under /tmp/soundtools-ftp (e.g. public_html/pmamanager/<file>)."""
import os, sys
from pyftpdlib.authorizers import DummyAuthorizer
from pyftpdlib.handlers import FTPHandler
from pyftpdlib.servers import FTPServer

home = sys.argv[1] if len(sys.argv) > 1 else "/tmp/soundtools-ftp"
os.makedirs(os.path.join(home, "public_html", "pmamanager"), exist_ok=True)
authorizer = DummyAuthorizer()
authorizer.add_user("FTP_USER_PLACEHOLDER", "FTP_PASSWORD_PLACEHOLDER", home, perm="elradfmw")
handler = FTPHandler
handler.authorizer = authorizer
FTPServer(("127.0.0.1", 21), handler).serve_forever()
