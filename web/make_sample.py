#!/usr/bin/env python3
"""Writes a small RGB test page as PNG (a colour gradient with a dark frame), standard library only."""
import struct, sys, zlib

def png(path, width=320, height=240):
    rows = []
    for y in range(height):
        row = bytearray([0])
        for x in range(width):
            edge = x < 8 or y < 8 or x >= width - 8 or y >= height - 8
            row += bytes((20, 20, 20)) if edge else bytes((x * 255 // width, y * 255 // height, 128))
        rows.append(bytes(row))
    def chunk(kind, data):
        return struct.pack(">I", len(data)) + kind + data + struct.pack(">I", zlib.crc32(kind + data) & 0xffffffff)
    with open(path, "wb") as f:
        f.write(b"\x89PNG\r\n\x1a\n")
        f.write(chunk(b"IHDR", struct.pack(">IIBBBBB", width, height, 8, 2, 0, 0, 0)))
        f.write(chunk(b"IDAT", zlib.compress(b"".join(rows))))
        f.write(chunk(b"IEND", b""))

png(sys.argv[1])
