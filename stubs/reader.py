#!/usr/bin/env python3
"""Stand-in for the reader program: an HTTP server on localhost:1414 that prints the
Japanese (text) and English (trans) line of each GET /new-text it gets."""
from http.server import BaseHTTPRequestHandler, HTTPServer
from urllib.parse import urlsplit, parse_qs


class Reader(BaseHTTPRequestHandler):
    def do_GET(self):
        url = urlsplit(self.path)
        if url.path != '/new-text':
            self.send_error(404)
            return
        query = parse_qs(url.query)
        for key in ('text', 'trans'):
            print(f'reader {key}: {query.get(key, [""])[0]}', flush=True)
        body = b'ok'
        self.send_response(200)
        self.send_header('Content-Type', 'text/plain')
        self.send_header('Content-Length', str(len(body)))
        self.end_headers()
        self.wfile.write(body)

    def log_message(self, *args):
        pass


HTTPServer(('localhost', 1414), Reader).serve_forever()
