#!/usr/bin/env python3
"""Stand-in for a tachograph driver card (written for this project): a virtual card that plugs
into vsmartcard's vpcd reader inside pcscd. Running means inserted, stopped means removed.

    python3 tachocard.py cards/ectr.json [--state FILE] [--fresh] [--port 35963]

It answers from a card data file (see cards/): SELECT, READ BINARY, PSO hash and signature,
VERIFY, UNBLOCK (RESET RETRY COUNTER) and UPDATE BINARY. Tries, PIN and written bytes are kept in a
working copy of the card file (--state), never in the tracked file.
"""
import argparse, hashlib, json, os, shutil, socket, struct, sys, tempfile

OK = b'\x90\x00'


def pad_code(code):
    """The card's form of a PIN or PUK: ASCII digits padded with FF to 8 bytes."""
    return code.encode('ascii') + b'\xff' * (8 - len(code))


def make_file(spec, fid):
    """A file's bytes: a repeating pattern of its size, with the text fields written over it."""
    data = bytearray((i * 7 + int(fid, 16)) & 0xFF for i in range(spec['size']))
    for offset, encoding, length, text in spec.get('fields', []):
        raw = text.encode(encoding)[:length].ljust(length, b' ')
        data[offset:offset + length] = raw
    return data


class Card:
    def __init__(self, state_path):
        self.state_path = state_path
        with open(state_path, encoding='utf-8') as f:
            self.state = json.load(f)
        self.files = {fid: make_file(spec, fid) for fid, spec in self.state['files'].items()}
        for fid, writes in self.state.get('written', {}).items():
            for offset, hexdata in writes:
                raw = bytes.fromhex(hexdata)
                self.files[fid][offset:offset + len(raw)] = raw
        self.reset()

    def reset(self):
        self.app = False
        self.current = None
        self.hash = None
        self.verified = False

    def save(self):
        with open(self.state_path, 'w', encoding='utf-8') as f:
            json.dump(self.state, f, ensure_ascii=False, indent=1)

    def apdu(self, cmd):
        cla, ins, p1, p2 = cmd[:4]
        body = cmd[5:5 + cmd[4]] if len(cmd) > 5 else b''
        le = cmd[4] if len(cmd) == 5 else None
        if ins == 0xA4:
            return self.select(p1, body)
        if ins == 0xB0:
            return self.read_binary((p1 << 8) | p2, le or 256)
        if ins == 0x2A and (p1, p2) == (0x90, 0x00):
            if self.current is None:
                return b'\x69\x86'
            self.hash = hashlib.sha256(bytes(self.files[self.current])).digest()
            return OK
        if ins == 0x2A and (p1, p2) == (0x9E, 0x9A):
            return self.sign(le or 256)
        if ins == 0x20:
            return self.verify(body)
        if ins == 0x2C:
            return self.unblock(body)
        if ins == 0xD6:
            return self.update_binary((p1 << 8) | p2, body)
        return b'\x6D\x00'

    def select(self, p1, body):
        if p1 == 0x04:
            self.app = self.state.get('application', True) and body == bytes.fromhex('FF544143484F')
            return OK if self.app else b'\x6A\x82'
        fid = body.hex().upper()
        if fid in self.files and (self.app or fid.startswith('00')):
            self.current = fid
            return OK
        return b'\x6A\x82'

    def read_binary(self, offset, le):
        if self.current is None:
            return b'\x69\x86'
        data = self.files[self.current]
        if offset >= len(data):
            return b'\x6B\x00'
        available = min(256, len(data) - offset)
        if le > available:
            return bytes([0x6C, available])
        return bytes(data[offset:offset + le]) + OK

    def sign(self, le):
        if self.hash is None:
            return b'\x69\x85'
        if self.state['type'] == 'SKZI' and not self.verified:
            return b'\x69\x82'
        signature = b''
        while len(signature) < le:
            signature += hashlib.sha256(self.state['key'].encode() + self.hash + bytes([len(signature)])).digest()
        self.hash = None
        return signature[:le] + OK

    def check_code(self, given, code_key, tries_key):
        """Compares a PIN or PUK; returns the status word and whether it matched."""
        if self.state[tries_key] == 0:
            return b'\x69\x83', False
        if given == pad_code(self.state[code_key]):
            return OK, True
        self.state[tries_key] -= 1
        self.save()
        return bytes([0x63, 0xC0 + self.state[tries_key]]), False

    def verify(self, body):
        status, matched = self.check_code(body, 'pin', 'pin_tries')
        if matched:
            self.verified = True
            self.state['pin_tries'] = self.state['pin_max']
            self.save()
        return status

    def unblock(self, body):
        status, matched = self.check_code(body[:8], 'puk', 'puk_tries')
        if matched:
            self.state['pin'] = body[8:16].rstrip(b'\xff').decode('ascii')
            self.state['pin_tries'] = self.state['pin_max']
            self.state['puk_tries'] = self.state['puk_max']
            self.save()
        return status

    def update_binary(self, offset, body):
        if self.current is None:
            return b'\x69\x86'
        self.files[self.current][offset:offset + len(body)] = body
        self.state.setdefault('written', {}).setdefault(self.current, []).append([offset, body.hex()])
        self.save()
        return OK


def recv_exact(sock, n):
    data = b''
    while len(data) < n:
        chunk = sock.recv(n - len(data))
        if not chunk:
            raise ConnectionError('vpcd closed the connection')
        data += chunk
    return data


def main():
    parser = argparse.ArgumentParser(description=__doc__.split('\n')[0])
    parser.add_argument('card')
    parser.add_argument('--state', help='working copy (default: in the temp folder, by card name)')
    parser.add_argument('--fresh', action='store_true', help='start again from the card file')
    parser.add_argument('--host', default='localhost')
    parser.add_argument('--port', type=int, default=35963)
    args = parser.parse_args()
    state = args.state or os.path.join(tempfile.gettempdir(), 'tachocard-' + os.path.basename(args.card))
    if args.fresh or not os.path.exists(state):
        shutil.copyfile(args.card, state)
    card = Card(state)
    atr = bytes.fromhex(card.state['atr'])

    sock = socket.create_connection((args.host, args.port))
    seen = False
    while True:
        size, = struct.unpack('>H', recv_exact(sock, 2))
        msg = recv_exact(sock, size)
        if size == 1:
            if msg[0] in (0, 1, 2):     # power off, power on, reset
                card.reset()
            elif msg[0] == 4:           # ATR
                sock.sendall(struct.pack('>H', len(atr)) + atr)
                if not seen:            # the reader has found the card
                    print('card inserted', flush=True)
                    seen = True
            continue
        reply = card.apdu(msg)
        sock.sendall(struct.pack('>H', len(reply)) + reply)


if __name__ == '__main__':
    try:
        main()
    except (ConnectionError, KeyboardInterrupt):
        sys.exit(0)
