#!/usr/bin/env python3
"""Writes the .resx files the library's screens load: for every class that reads images
through ComponentResourceManager, and for TelbeNix's Properties/Resources, one blank 1x1 image per name, of the kind
the code casts it to (Bitmap/Image -> PNG, Icon -> ICO). Run from the repository root; the library project
embeds each file under the manifest name the code asks for."""
import base64, glob, re, struct, zlib

def png():
    raw = b'\x00\x00\x00\x00\x00'
    def chunk(t, d):
        return struct.pack('>I', len(d)) + t + d + struct.pack('>I', zlib.crc32(t + d) & 0xffffffff)
    return b'\x89PNG\r\n\x1a\n' + chunk(b'IHDR', struct.pack('>IIBBBBB', 1, 1, 8, 6, 0, 0, 0)) + chunk(b'IDAT', zlib.compress(raw)) + chunk(b'IEND', b'')

def ico():
    bmp = struct.pack('<IiiHHIIiiII', 40, 1, 2, 1, 32, 0, 8, 0, 0, 0, 0) + b'\x00' * 4 + b'\x00' * 4
    return struct.pack('<HHH', 0, 1, 1) + struct.pack('<BBBBHHII', 1, 1, 0, 0, 1, 32, len(bmp), 22) + bmp

TYPES = {
    'png': ('System.Drawing.Bitmap, System.Drawing, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a', base64.b64encode(png()).decode()),
    'ico': ('System.Drawing.Icon, System.Drawing, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a', base64.b64encode(ico()).decode()),
}
HEAD = '''<?xml version="1.0" encoding="utf-8"?>
<!-- Blank placeholder images (build/make-resx.py). -->
<root>
  <resheader name="resmimetype"><value>text/microsoft-resx</value></resheader>
  <resheader name="version"><value>2.0</value></resheader>
  <resheader name="reader"><value>System.Resources.ResXResourceReader, System.Windows.Forms, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089</value></resheader>
  <resheader name="writer"><value>System.Resources.ResXResourceWriter, System.Windows.Forms, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089</value></resheader>
'''

def write(path, items):
    with open(path, 'w') as f:
        f.write(HEAD)
        for name, kind in sorted(items.items()):
            t, v = TYPES[kind]
            f.write('  <data name="%s" type="%s" mimetype="application/x-microsoft.net.object.bytearray.base64"><value>%s</value></data>\n' % (name, t, v))
        f.write('</root>\n')
    print(path)

for part in ['IxtaVik', 'TelneZa', 'ATM', 'ZALVILIX', 'TelbeNix', 'JalraRex']:
    for cs in glob.glob(part + '/src/**/*.cs', recursive=True):
        if '/NLog/' in cs:
            continue
        text = open(cs, encoding='utf-8-sig', errors='replace').read()
        if 'ComponentResourceManager(typeof(' in text:
            items = {n: 'ico' if 'Icon' in t else 'png' for t, n in re.findall(r'\(\(([\w.]+)\)\(resources\.GetObject\("([^"]+)"\)\)\)', text)}
            write(re.sub(r'(\.Designer)?\.cs$', '.resx', cs), items)
        if cs.endswith('Properties/Resources.Designer.cs'):
            items = {n: 'ico' if t == 'Icon' else 'png' for t, n in re.findall(r'static System\.Drawing\.(\w+) \w+ \{\s*get \{\s*object obj = ResourceManager\.GetObject\("([^"]+)"', text)}
            write(cs.replace('.Designer.cs', '.resx'), items)
