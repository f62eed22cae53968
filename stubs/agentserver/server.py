#!/usr/bin/env python3
"""Stand-in for the agent server: one small HTTPS server on 127.0.0.1.

State is kept in memory. The install keys are given at start (--keys), and optionally the
organization key that registrations must carry when they carry one (--org-key); a self-signed certificate
for localhost and 127.0.0.1 is made at start and added to the system trust (as root), so that
Mono's HTTPS client accepts it. Tokens are made at registration and checked afterwards.
Prints "LISTENING 127.0.0.1:<port>" once it serves.

Requests go to /servlet/AgentServlet (GET or POST), named by RequestType. For tries and tests,
QueueJob (agentname, job) queues a job line for an agent and AgentStatus (agentname) shows in JSON
what the agent has sent: accounts, add time and job results.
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
import time
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import parse_qs, urlsplit

TRUST_FOLDER = "/usr/local/share/ca-certificates"


class Agents:
    def __init__(self, keys, org_key):
        self.keys = set(keys)
        self.org_key = org_key
        self.agents = {}  # agent name -> its key, tokens, accounts, add time, jobs and results
        self.lock = threading.Lock()

    def register(self, name, key, org_key, reinstall):
        with self.lock:
            if key not in self.keys:
                return "invalid user or installkey"
            if org_key and self.org_key is not None and org_key != self.org_key:
                return "Invalid_Org_AgentKey"
            known = self.agents.get(name)
            if known and not reinstall:
                return "ALREADY_AVAILABLE"
            if known and known["key"] != key:
                return "AUTHENTICATION_FAILED"
            agent = known or {"key": key, "accounts": [], "userAddTime": None, "jobs": [], "results": []}
            agent.update(token=secrets.token_hex(16), meauthtoken=secrets.token_hex(16))
            self.agents[name] = agent
            return json.dumps({"authToken": agent["token"], "meauthtoken": agent["meauthtoken"]})

    def by_token(self, token):
        return next((a for a in self.agents.values() if token and a["token"] == token), None)

    def with_token(self, params):
        """Requests that carry the agent's token: a token it did not give is refused."""
        kind = params.get("RequestType")
        with self.lock:
            agent = self.by_token(params.get("authtoken"))
            if agent is None:
                return "" if kind == "FetchJob" else "AUTHENTICATION_FAILED"
            if kind == "AuthenticateAgent":
                return "AUTHENTICATION_SUCCESS"
            if kind == "AddUserAccount":
                name = params.get("accountName", "")
                if not name:
                    return "FAILED"
                if name not in agent["accounts"]:
                    agent["accounts"].append(name)
                return "SUCCESS"
            if kind == "UpdateUserAddTime":
                agent["userAddTime"] = int(time.time())
                return "SUCCESS"
            if kind == "FetchJob":
                jobs, agent["jobs"] = agent["jobs"], []
                return "\n".join(jobs)
            if kind == "JobResult":
                agent["results"].append({k: params.get(k, "") for k in ("jobId", "status", "message")})
                return "SUCCESS"
        return "UNKNOWN_REQUEST"

    def queue(self, name, job):
        with self.lock:
            if name not in self.agents:
                return "UNKNOWN_AGENT"
            self.agents[name]["jobs"].append(job)
            return "QUEUED"

    def status(self, name):
        with self.lock:
            agent = self.agents.get(name)
            if agent is None:
                return "UNKNOWN_AGENT"
            return json.dumps({k: agent[k] for k in ("accounts", "userAddTime", "jobs", "results")})


def handle(agents, params):
    kind = params.get("RequestType", "")
    if kind == "PingTest":
        return "PING_SUCCESSS"
    if kind in ("InstallAgent", "ReinstallAgent"):
        return agents.register(params.get("agentname", ""), params.get("installKey", ""), params.get("orgKey", ""),
                               kind == "ReinstallAgent")
    if kind in ("AuthenticateAgent", "AddUserAccount", "UpdateUserAddTime", "FetchJob", "JobResult"):
        return agents.with_token(params)
    if kind == "QueueJob":
        return agents.queue(params.get("agentname", ""), params.get("job", ""))
    if kind == "AgentStatus":
        return agents.status(params.get("agentname", ""))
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
            path = urlsplit(self.path).path
            if path == "/":
                body = b"agent server stand-in"
            elif path == "/servlet/AgentServlet":
                body = handle(agents, self._params()).encode("utf-8")
            else:
                self.send_error(404)
                return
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
    parser.add_argument("--org-key", default=None, help="the organization key registrations must carry")
    args = parser.parse_args()
    folder = tempfile.mkdtemp(prefix="agentserver-")
    tag = secrets.token_hex(4)
    cert, key = make_certificate(folder, tag)
    trust(cert, tag)
    context = ssl.SSLContext(ssl.PROTOCOL_TLS_SERVER)
    context.load_cert_chain(cert, key)
    server = ThreadingHTTPServer(("127.0.0.1", args.port), make_handler(Agents((k for k in args.keys.split(",") if k), args.org_key)))
    server.socket = context.wrap_socket(server.socket, server_side=True)
    print("LISTENING 127.0.0.1:%d" % server.server_address[1], flush=True)
    server.serve_forever()


if __name__ == "__main__":
    main()
