#!/usr/bin/env python3
"""Stand-in for the game's configuration server: serves config.json beside this file for any GET
of a path under /configs/, on 127.0.0.1:8642. The game reaches it through http_proxy."""
import http.server, os, urllib.parse

CONFIG = os.path.join(os.path.dirname(os.path.abspath(__file__)), "config.json")


class Handler(http.server.BaseHTTPRequestHandler):
    def do_GET(self):
        if not urllib.parse.urlsplit(self.path).path.startswith("/configs/"):
            self.send_error(404)
            return
        with open(CONFIG, "rb") as f:
            body = f.read()
        self.send_response(200)
        self.send_header("Content-Type", "application/json")
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)


http.server.ThreadingHTTPServer(("127.0.0.1", 8642), Handler).serve_forever()
