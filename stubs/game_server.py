#!/usr/bin/env python3
"""Stand-in for the game server: sends one bundle of quest inquire messages (type 352)
out on ffxiv0, the far end of the GBE veth pair that stubs/start.sh makes, as Ethernet +
IPv4 + TCP frames from and to 127.0.0.1. Run as root: game_server.py [--zlib] [--mss N]
QUEST:SCENE ..."""
import argparse, socket, struct, zlib

parser = argparse.ArgumentParser()
parser.add_argument('scenes', nargs='+', help='QUEST:SCENE')
parser.add_argument('--zlib', action='store_true', help='compress the bundle body')
parser.add_argument('--mss', type=int, default=1460, help='largest TCP payload of one frame')
args = parser.parse_args()

blocks = b''
for pair in args.scenes:
    quest, scene = (int(x) for x in pair.split(':'))
    block = bytearray(48)
    struct.pack_into('<h', block, 0, len(block))
    struct.pack_into('<h', block, 18, 352)
    struct.pack_into('<h', block, 40, quest)
    block[44] = scene
    blocks += bytes(block)

body = zlib.compress(blocks) if args.zlib else blocks
header = bytearray(40)
header[0:2] = b'RR'
struct.pack_into('<i', header, 24, len(header) + len(body))
struct.pack_into('<h', header, 30, len(args.scenes))
bundle = bytes(header) + body

localhost = socket.inet_aton('127.0.0.1')
sock = socket.socket(socket.AF_PACKET, socket.SOCK_RAW)
sock.bind(('ffxiv0', 0))
seq = 1
for ip_id, offset in enumerate(range(0, len(bundle), args.mss), start=1):
    payload = bundle[offset:offset + args.mss]
    tcp = struct.pack('!HHIIBBHHH', 54992, 55006, seq, 0, 5 << 4, 0x18, 65535, 0, 0)
    ip = struct.pack('!BBHHHBBH4s4s', 0x45, 0, 20 + len(tcp) + len(payload), ip_id, 0, 64, 6, 0,
                     localhost, localhost)
    ethernet = b'\x02\x00\x00\x00\x00\x02' + b'\x02\x00\x00\x00\x00\x01' + b'\x08\x00'
    sock.send(ethernet + ip + tcp + payload)
    seq += len(payload)
print(f'sent {len(bundle)} bytes in {ip_id} frame(s)')
