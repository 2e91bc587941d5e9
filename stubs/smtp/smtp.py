#!/usr/bin/python3
"""Stand-in for a mail server, for running the site locally and in tests.

It is not a real mail server: it relays nothing. It speaks SMTP with STARTTLS
and AUTH (LOGIN/PLAIN), as src/EmailSender.cs expects, and keeps every
accepted message as a file in a Maildir (<state dir>/maildir/new/).

Usage: /usr/bin/python3 stubs/smtp/smtp.py <state dir> <port> <username> <password>

Listens on 127.0.0.1:<port>. At start it makes (if missing) a self-signed
certificate for "localhost" in <state dir>/cert.pem + key.pem and adds it to
the current user's Mono trust store with `cert-sync --user`, so that Mono's
SmtpClient (EnableSsl=true) accepts it. Runs until SIGTERM or SIGINT.
"""
import os
import signal
import ssl
import subprocess
import sys
import threading
import warnings

from aiosmtpd.controller import Controller
from aiosmtpd.handlers import Mailbox
from aiosmtpd.smtp import AuthResult, LoginPassword


def make_certificate(state_dir):
    cert = os.path.join(state_dir, "cert.pem")
    key = os.path.join(state_dir, "key.pem")
    if not (os.path.exists(cert) and os.path.exists(key)):
        subprocess.run(
            ["openssl", "req", "-x509", "-newkey", "rsa:2048", "-nodes",
             "-days", "365", "-subj", "/CN=localhost",
             "-addext", "subjectAltName=DNS:localhost",
             "-keyout", key, "-out", cert],
            check=True, stdout=subprocess.DEVNULL, stderr=subprocess.DEVNULL)
    # Mono's TLS client checks certificates against its own store, not the
    # system one; cert-sync (ca-certificates-mono) adds the certificate there.
    # Twice: when an older CN=localhost certificate is in the store, the first
    # run writes the new one to the BTLS store under the same file name and then
    # deletes that file as "the old one", leaving nothing; the second adds it.
    for _ in range(2):
        subprocess.run(["cert-sync", "--user", cert], check=True,
                       stdout=subprocess.DEVNULL, stderr=subprocess.DEVNULL)
    return cert, key


def tls_context(cert, key):
    ctx = ssl.SSLContext(ssl.PROTOCOL_TLS_SERVER)
    ctx.load_cert_chain(cert, key)
    # Mono's SmtpClient (EnableSsl=true) offers only TLS 1.0 (it settles on
    # ECDHE-RSA-AES256-SHA), which OpenSSL 3 allows only at security level 0.
    with warnings.catch_warnings():
        warnings.simplefilter("ignore", DeprecationWarning)
        ctx.minimum_version = ssl.TLSVersion.TLSv1
    ctx.set_ciphers("DEFAULT:@SECLEVEL=0")
    return ctx


def authenticator(username, password):
    def check(server, session, envelope, mechanism, auth_data):
        ok = (mechanism in ("LOGIN", "PLAIN")
              and isinstance(auth_data, LoginPassword)
              and auth_data.login == username.encode()
              and auth_data.password == password.encode())
        return AuthResult(success=ok, handled=False)
    return check


def main():
    if len(sys.argv) != 5:
        sys.exit("usage: smtp.py <state dir> <port> <username> <password>")
    state_dir, port, username, password = sys.argv[1:]
    os.makedirs(state_dir, exist_ok=True)
    cert, key = make_certificate(state_dir)

    controller = Controller(
        Mailbox(os.path.join(state_dir, "maildir")),
        hostname="127.0.0.1", port=int(port),
        server_hostname="localhost",
        tls_context=tls_context(cert, key), require_starttls=True,
        authenticator=authenticator(username, password),
        auth_require_tls=True)
    controller.start()

    stop = threading.Event()
    signal.signal(signal.SIGTERM, lambda *_: stop.set())
    signal.signal(signal.SIGINT, lambda *_: stop.set())
    print(f"smtp stand-in listening on 127.0.0.1:{port}", flush=True)
    stop.wait()
    controller.stop()


if __name__ == "__main__":
    main()
