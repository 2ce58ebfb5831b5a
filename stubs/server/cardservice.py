#!/usr/bin/env python3
"""Stand-in for the company's card service (written for this project), on this machine only.

    python3 cardservice.py [--port 5080] [--users users.json] [--store DIR]

POST /               -> True
POST /GetToken       username, password -> a new token (204, empty, when wrong)
POST /GetCompanyName token -> the company name (204, empty, when the token is unknown)
POST /Upload         token, file -> stored under STORE/<company>/, True (403 for an unknown token)

Fields come from the multipart form, or from the query string. Tokens live in memory only: a
restarted server has forgotten them.
"""
import argparse, email.parser, email.policy, json, os, secrets, urllib.parse
from http.server import HTTPServer, BaseHTTPRequestHandler

HERE = os.path.dirname(os.path.abspath(__file__))


def form_fields(content_type, body):
    """Text fields and files of a multipart/form-data body."""
    fields, files = {}, {}
    if not content_type.startswith('multipart/form-data'):
        return fields, files
    message = email.parser.BytesParser(policy=email.policy.HTTP).parsebytes(
        b'Content-Type: ' + content_type.encode() + b'\r\n\r\n' + body)
    for part in message.iter_parts():
        name = part.get_param('name', header='content-disposition')
        filename = part.get_filename()
        if filename:
            files[name] = (filename, part.get_payload(decode=True))
        else:
            fields[name] = part.get_payload(decode=True).decode('utf-8')
    return fields, files


class Handler(BaseHTTPRequestHandler):
    tokens = {}

    def reply(self, text, status=200):
        data = text.encode('utf-8')
        if not data and status == 200:
            status = 204
        self.send_response(status)
        self.send_header('Content-Type', 'text/plain; charset=utf-8')
        self.send_header('Content-Length', str(len(data)))
        self.end_headers()
        self.wfile.write(data)

    def do_POST(self):
        url = urllib.parse.urlsplit(self.path)
        body = self.rfile.read(int(self.headers.get('Content-Length', 0)))
        fields, files = form_fields(self.headers.get('Content-Type', ''), body)
        fields.update({k: v[0] for k, v in urllib.parse.parse_qs(url.query).items()})
        user = self.tokens.get(fields.get('token', ''))
        if url.path == '/':
            self.reply('True')
        elif url.path == '/GetToken':
            with open(self.server.users, encoding='utf-8') as f:
                users = json.load(f)
            found = [u for u in users if u['username'] == fields.get('username') and u['password'] == fields.get('password')]
            token = secrets.token_hex(16) if found else ''
            if found:
                self.tokens[token] = found[0]
            self.reply(token)
        elif url.path == '/GetCompanyName':
            self.reply(user['company'] if user else '')
        elif url.path == '/Upload':
            if not user or 'file' not in files:
                self.reply('False', 403)
                return
            filename, data = files['file']
            folder = os.path.join(self.server.store, user['company'])
            os.makedirs(folder, exist_ok=True)
            with open(os.path.join(folder, os.path.basename(filename)), 'wb') as f:
                f.write(data)
            self.reply('True')
        else:
            self.reply('Not found', 404)


def main():
    parser = argparse.ArgumentParser(description=__doc__.split('\n')[0])
    parser.add_argument('--port', type=int, default=5080)
    parser.add_argument('--users', default=os.path.join(HERE, 'users.json'))
    parser.add_argument('--store', default=os.path.join(HERE, 'uploads'))
    args = parser.parse_args()
    server = HTTPServer(('localhost', args.port), Handler)
    server.users, server.store = args.users, args.store
    print('card service on port', args.port, flush=True)
    server.serve_forever()


if __name__ == '__main__':
    main()
