#!/usr/bin/env python3
"""Stand-in for the ArticleForge and WordAi web APIs, which cannot be reached from here.

Serves HTTPS on localhost with a self-signed certificate that Mono is made to trust:
  POST /api/create_article                                   (ArticleForge)
  POST /users/regular-api.php, POST /users/turing-api.php    (WordAi)
Answers are computed from each request and checked against the account given at start.

  python3 stubs/api_stub.py [--port N] [--key K] [--email E] [--password P] [-- COMMAND ...]
With a COMMAND, it serves while the command runs, then stops with the command's exit code."""
import argparse, hashlib, json, os, ssl, subprocess, sys, threading
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import parse_qs

parser = argparse.ArgumentParser()
parser.add_argument("--port", type=int, default=8443)
parser.add_argument("--key", default="af-test-key")
parser.add_argument("--email", default="user@example.com")
parser.add_argument("--password", default="secret")
parser.add_argument("command", nargs=argparse.REMAINDER)
args = parser.parse_args()


def create_article(form):
    get = lambda name: form.get(name, [""])[0]
    if get("key") != args.key:
        return {"status": "Fail", "error_message": "Invalid secret key"}
    if not get("keyword"):
        return {"status": "Fail", "error_message": "No keyword given"}
    lines = [get("keyword").title()] if get("title") == "1" else []
    subs = [s.strip() for s in get("sub_keywords").split(",") if s.strip()]
    lines.append("An article about %s%s." % (get("keyword"), ", covering " + " and ".join(subs) if subs else ""))
    skip = ("key", "keyword", "sub_keywords", "title", "auto_links[]")
    lines += ["%s: %s" % (name, get(name)) for name in sorted(form) if name not in skip]
    lines += ["See also: " + link for link in form.get("auto_links[]", [])]
    return {"status": "Success", "article": "\n".join(lines)}


def spin(form, turing):
    get = lambda name: form.get(name, [""])[0]
    zkey = hashlib.md5(("zenno" + get("email")).encode()).hexdigest()
    if (get("email"), get("pass")) != (args.email, args.password) or get("zkey") != zkey or get("reftype") != "zenno":
        return "Error: login, password or zkey is wrong"
    return " ".join("{%s|%s}" % (w, w[::-1] if turing else w.upper()) for w in get("s").split())


class Handler(BaseHTTPRequestHandler):
    protocol_version = "HTTP/1.1"

    def do_POST(self):
        form = parse_qs(self.rfile.read(int(self.headers.get("Content-Length", 0))).decode(), keep_blank_values=True)
        if self.path == "/api/create_article":
            body, kind = json.dumps(create_article(form)), "application/json"
        elif self.path in ("/users/regular-api.php", "/users/turing-api.php"):
            body, kind = spin(form, "turing" in self.path), "text/plain"
        else:
            self.send_error(404)
            return
        data = body.encode()
        self.send_response(200)
        self.send_header("Content-Type", kind + "; charset=utf-8")
        self.send_header("Content-Length", str(len(data)))
        self.end_headers()
        self.wfile.write(data)


def certificate():
    # A subject of its own: Mono finds a trusted certificate by its subject, and other checkouts make their own.
    folder = os.path.join(os.path.dirname(os.path.abspath(__file__)), ".cert")
    cert, key = os.path.join(folder, "cert.pem"), os.path.join(folder, "key.pem")
    if not os.path.exists(cert):
        os.makedirs(folder, exist_ok=True)
        subprocess.run(["openssl", "req", "-x509", "-newkey", "rsa:2048", "-nodes", "-days", "3650", "-keyout", key,
                        "-out", cert, "-subj", "/CN=localhost/OU=" + os.urandom(4).hex(), "-addext", "subjectAltName=DNS:localhost"],
                       check=True, capture_output=True)
    subprocess.run(["cert-sync", "--user", cert], check=True, capture_output=True)
    return cert, key


context = ssl.SSLContext(ssl.PROTOCOL_TLS_SERVER)
context.load_cert_chain(*certificate())
server = ThreadingHTTPServer(("localhost", args.port), Handler)
server.socket = context.wrap_socket(server.socket, server_side=True)
command = args.command[1:] if args.command[:1] == ["--"] else args.command
if not command:
    print("serving on https://localhost:%d" % args.port, flush=True)
    server.serve_forever()
threading.Thread(target=server.serve_forever, daemon=True).start()
sys.exit(subprocess.run(command).returncode)
