#!/usr/bin/env python3
"""Stand-in for the mail server the program sends through (hostSMTP, portSMTP): on 127.0.0.1:2525 it requires STARTTLS
(the stand-in's certificate, see setup.sh) and AUTH with an account below, and prints each mail it accepts (aiosmtpd's
Debugging handler). Debian's python3-aiosmtpd."""
import os, ssl, sys, time
from aiosmtpd.controller import Controller
from aiosmtpd.handlers import Debugging
from aiosmtpd.smtp import AuthResult

STATE = os.environ.get("PRIVENEX_STANDIN_DIR", "/var/lib/privenex-standin")
ACCOUNTS = {"avisos@privenex.local": "Avisos2024"}  # mailbox -> password


def autenticar(server, session, envelope, mechanism, data):
    return AuthResult(success=ACCOUNTS.get(data.login.decode()) == data.password.decode())


tls = ssl.create_default_context(ssl.Purpose.CLIENT_AUTH)
tls.load_cert_chain(f"{STATE}/server.crt", f"{STATE}/server.key")
tls.minimum_version = ssl.TLSVersion.TLSv1
tls.set_ciphers("DEFAULT:@SECLEVEL=0")  # Mono's SmtpClient negotiates TLS 1.0
Controller(Debugging(sys.stdout), hostname="127.0.0.1", port=2525, tls_context=tls, require_starttls=True,
           authenticator=autenticar, auth_required=True).start()
while True:
    time.sleep(3600)
