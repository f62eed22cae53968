#!/usr/bin/env python3
"""Stand-in for the agent server: one small HTTPS server on 127.0.0.1.

State is kept in memory. The install keys are given at start (--keys); a self-signed certificate
for localhost and 127.0.0.1 is made at start and added to the system trust (as root), so that
Mono's HTTPS client accepts it. Tokens are made at registration and checked afterwards.
Prints "LISTENING 127.0.0.1:<port>" once it serves.
"""
import argparse
import json
import os
import secrets
import shutil
import ssl
import subprocess
import sys
import tempfile
import threading
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import parse_qs, urlsplit

TRUST_FOLDER = "/usr/local/share/ca-certificates"


class Agents:
    def __init__(self, keys):
        self.keys = set(keys)
        self.agents = {}  # agent name -> {"key", "token", "meauthtoken"}
        self.lock = threading.Lock()

    def register(self, name, key, reinstall):
        with self.lock:
            if key not in self.keys:
                return "invalid user or installkey"
            if name in self.agents and not reinstall:
                return "ALREADY_AVAILABLE"
            agent = {"key": key, "token": secrets.token_hex(16), "meauthtoken": secrets.token_hex(16)}
            self.agents[name] = agent
            return json.dumps({"authToken": agent["token"], "meauthtoken": agent["meauthtoken"]})


def handle(agents, params):
    kind = params.get("RequestType", "")
    if kind == "PingTest":
        return "PING_SUCCESSS"
    if kind in ("InstallAgent", "ReinstallAgent"):
        return agents.register(params.get("agentname", ""), params.get("installKey", ""), kind == "ReinstallAgent")
    return "UNKNOWN_REQUEST"


def make_handler(agents):
    class Handler(BaseHTTPRequestHandler):
        def _params(self):
            query = urlsplit(self.path).query
            length = int(self.headers.get("Content-Length") or 0)
            body = self.rfile.read(length).decode("utf-8") if length else ""
            merged = {k: v[-1] for k, v in parse_qs(query, keep_blank_values=True).items()}
            merged.update({k: v[-1] for k, v in parse_qs(body, keep_blank_values=True).items()})
            return merged

        def _answer(self):
            if urlsplit(self.path).path != "/servlet/AgentServlet":
                self.send_error(404)
                return
            body = handle(agents, self._params()).encode("utf-8")
            self.send_response(200)
            self.send_header("Content-Type", "text/plain; charset=utf-8")
            self.send_header("Content-Length", str(len(body)))
            self.end_headers()
            self.wfile.write(body)

        do_GET = do_POST = _answer

        def log_message(self, fmt, *args):
            sys.stderr.write("%s\n" % (fmt % args))

    return Handler


def make_certificate(folder, tag):
    """The subject carries the tag too: Mono's trust store files certificates by subject.
    127.0.0.1 is also named as a DNS name, since Mono matches an address only that way."""
    cert, key = os.path.join(folder, "server.crt"), os.path.join(folder, "server.key")
    subprocess.run(["openssl", "req", "-x509", "-newkey", "rsa:2048", "-nodes", "-days", "30",
                    "-subj", "/CN=localhost/O=agent-server-stub %s" % tag, "-addext", "subjectAltName=DNS:localhost,IP:127.0.0.1,DNS:127.0.0.1",
                    "-addext", "basicConstraints=critical,CA:TRUE",
                    "-keyout", key, "-out", cert], check=True, capture_output=True)
    return cert, key


def trust(cert, tag):
    """Each certificate gets a file name of its own, so the trust store always sees a change."""
    try:
        os.makedirs(TRUST_FOLDER, exist_ok=True)
        for old in os.listdir(TRUST_FOLDER):
            if old.startswith("agent-server-stub"):
                os.remove(os.path.join(TRUST_FOLDER, old))
        shutil.copyfile(cert, os.path.join(TRUST_FOLDER, "agent-server-stub-%s.crt" % tag))
        subprocess.run(["update-ca-certificates"], check=True, capture_output=True)
    except (OSError, subprocess.CalledProcessError) as error:
        sys.stderr.write("could not trust the certificate: %s\n" % error)


def main():
    parser = argparse.ArgumentParser()
    parser.add_argument("--port", type=int, default=0)
    parser.add_argument("--keys", default="", help="install keys, comma separated")
    args = parser.parse_args()
    folder = tempfile.mkdtemp(prefix="agentserver-")
    tag = secrets.token_hex(4)
    cert, key = make_certificate(folder, tag)
    trust(cert, tag)
    context = ssl.SSLContext(ssl.PROTOCOL_TLS_SERVER)
    context.load_cert_chain(cert, key)
    server = ThreadingHTTPServer(("127.0.0.1", args.port), make_handler(Agents(k for k in args.keys.split(",") if k)))
    server.socket = context.wrap_socket(server.socket, server_side=True)
    print("LISTENING 127.0.0.1:%d" % server.server_address[1], flush=True)
    server.serve_forever()


if __name__ == "__main__":
    main()
