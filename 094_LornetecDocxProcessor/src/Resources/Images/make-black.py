#!/usr/bin/env python3
"""Writes the black pictures the Obfuscator puts in place of a document's images: one 1x1 black image per type its
switch names (bmp, emf, gif, jpg, png, tif, svg, wdp, webp, wmf). Run once in this folder; the files are committed.
jpg, webp and wdp come from Debian's cjpeg (libjpeg-turbo-progs), cwebp (webp) and JxrEncApp (libjxr-tools)."""
import os, struct, subprocess, tempfile, zlib


def png():
    def chunk(kind, data):
        return struct.pack('>I', len(data)) + kind + data + struct.pack('>I', zlib.crc32(kind + data))
    # 1x1, greyscale, 1 bit; the one scanline is filter 0 and a 0 bit (black)
    return (b'\x89PNG\r\n\x1a\n' + chunk(b'IHDR', struct.pack('>IIBBBBB', 1, 1, 1, 0, 0, 0, 0))
            + chunk(b'IDAT', zlib.compress(b'\x00\x00', 9)) + chunk(b'IEND', b''))


def bmp():
    # BITMAPFILEHEADER + BITMAPINFOHEADER, 1x1 at 24 bits, one black pixel padded to 4 bytes
    return (b'BM' + struct.pack('<IHHI', 58, 0, 0, 54)
            + struct.pack('<IiiHHIIiiII', 40, 1, 1, 1, 24, 0, 4, 2835, 2835, 0, 0) + b'\x00' * 4)


def gif():
    # two black colour table entries; LZW (min code size 2): clear, index 0, end
    return (b'GIF89a' + struct.pack('<HHBBB', 1, 1, 0x80, 0, 0) + b'\x00' * 6
            + b'\x2c' + struct.pack('<HHHHB', 0, 0, 1, 1, 0) + b'\x02\x02\x44\x01\x00' + b'\x3b')


def tif():
    # little-endian baseline bilevel TIFF, BlackIsZero, one uncompressed strip holding a 0 bit
    entries = [(256, 3, 1, 1), (257, 3, 1, 1), (258, 3, 1, 1), (259, 3, 1, 1), (262, 3, 1, 1),
               (273, 4, 1, 0), (278, 3, 1, 1), (279, 4, 1, 1), (282, 5, 1, 0), (283, 5, 1, 0), (296, 3, 1, 2)]
    ifd_size = 2 + 12 * len(entries) + 4
    rational = 8 + ifd_size
    strip = rational + 8
    values = {273: strip, 282: rational, 283: rational}
    ifd = struct.pack('<H', len(entries)) + b''.join(
        struct.pack('<HHI', tag, kind, count) + (struct.pack('<I', values[tag]) if tag in values else struct.pack('<HH', value, 0))
        for tag, kind, count, value in entries) + struct.pack('<I', 0)
    return b'II*\x00' + struct.pack('<I', 8) + ifd + struct.pack('<II', 72, 1) + b'\x00'


def wmf():
    def record(function, *params):
        return struct.pack('<IH', 3 + len(params), function) + struct.pack(f'<{len(params)}H', *params)
    body = (record(0x020B, 0, 0)                # SETWINDOWORG 0,0
            + record(0x020C, 1, 1)              # SETWINDOWEXT 1,1
            + record(0x02FC, 0, 0, 0, 0)        # CREATEBRUSHINDIRECT solid, black
            + record(0x012D, 0)                 # SELECTOBJECT 0
            + record(0x041B, 1, 1, 0, 0)        # RECTANGLE bottom, right, top, left
            + record(0x0000))                   # EOF
    header = struct.pack('<HHHIHIH', 1, 9, 0x0300, (18 + len(body)) // 2, 1, 7, 0)
    placeable = struct.pack('<IHhhhhHI', 0x9AC6CDD7, 0, 0, 0, 1, 1, 96, 0)
    checksum = 0
    for (word,) in struct.iter_unpack('<H', placeable[:20]):
        checksum ^= word
    return placeable + struct.pack('<H', checksum) + header + body


def emf():
    records = (struct.pack('<III', 37, 12, 0x80000004)           # SELECTOBJECT stock BLACK_BRUSH
               + struct.pack('<II4i', 43, 24, 0, 0, 1, 1)        # RECTANGLE 0,0,1,1
               + struct.pack('<IIIII', 14, 20, 0, 16, 20))       # EOF
    size = 88 + len(records)
    header = struct.pack('<II4i4iIIIIHHIII2i2i', 1, 88, 0, 0, 0, 0, 0, 0, 26, 26, 0x464D4520, 0x10000,
                         size, 4, 1, 0, 0, 0, 0, 1920, 1080, 508, 286)
    return header + records


def tool(args, source, extension):
    with tempfile.TemporaryDirectory() as folder:
        output = os.path.join(folder, 'out' + extension)
        subprocess.run([a.replace('IN', source).replace('OUT', output) for a in args], check=True, capture_output=True)
        with open(output, 'rb') as f:
            return f.read()


files = {'black.png': png(), 'black.bmp': bmp(), 'black.gif': gif(), 'black.tif': tif(), 'black.wmf': wmf(),
         'black.emf': emf(),
         'black.svg': b'<svg xmlns="http://www.w3.org/2000/svg" width="1" height="1"><rect width="1" height="1"/></svg>\n'}
with tempfile.TemporaryDirectory() as work:
    pgm = os.path.join(work, 'black.pgm')
    with open(pgm, 'wb') as f:
        f.write(b'P5 1 1 255\n\x00')
    with open(os.path.join(work, 'black.bmp'), 'wb') as f:
        f.write(files['black.bmp'])
    with open(os.path.join(work, 'black.png'), 'wb') as f:
        f.write(files['black.png'])
    files['black.jpg'] = tool(['cjpeg', '-grayscale', '-optimize', '-outfile', 'OUT', 'IN'], pgm, '.jpg')
    files['black.webp'] = tool(['cwebp', '-quiet', '-lossless', '-metadata', 'none', 'IN', '-o', 'OUT'], os.path.join(work, 'black.png'), '.webp')
    files['black.wdp'] = tool(['JxrEncApp', '-i', 'IN', '-o', 'OUT', '-q', '1'], os.path.join(work, 'black.bmp'), '.wdp')
for name, data in files.items():
    with open(name, 'wb') as f:
        f.write(data)
