# Stand-in for the catalogue back end's images: writes the small PNGs that data/catalog.json and
# the mesh JSON name into data/files/. Run: python3 make-images.py (standard library only).
import os, struct, zlib

def png(w, h, pixel):
    raw = b''.join(b'\0' + bytes(c for x in range(w) for c in pixel(x, y)) for y in range(h))
    chunk = lambda kind, data: struct.pack('>I', len(data)) + kind + data + struct.pack('>I', zlib.crc32(kind + data))
    return (b'\x89PNG\r\n\x1a\n' + chunk(b'IHDR', struct.pack('>IIBBBBB', w, h, 8, 2, 0, 0, 0))
            + chunk(b'IDAT', zlib.compress(raw, 9)) + chunk(b'IEND', b''))

PATTERNS = {
    'solid': lambda a, b: lambda x, y: a,
    'stripes': lambda a, b: lambda x, y: a if (y // 4) % 2 == 0 else b,
    'checker': lambda a, b: lambda x, y: a if (x // 4 + y // 4) % 2 == 0 else b,
    'dot': lambda a, b: lambda x, y: b if (x - 7.5) ** 2 + (y - 7.5) ** 2 < 25 else a,
}

# path under files/: (width, height, pattern, colour, second colour)
IMAGES = {
    'img/banner-1.png': (32, 16, 'stripes', (200, 60, 60), (240, 200, 200)),
    'img/banner-2.png': (32, 16, 'stripes', (50, 90, 180), (200, 215, 245)),
    'img/banner-3.png': (32, 16, 'checker', (40, 140, 80), (210, 240, 220)),
    'img/series-1.png': (16, 16, 'solid', (150, 110, 70), None),
    'img/series-2.png': (16, 16, 'solid', (70, 110, 150), None),
    'img/series-3.png': (16, 16, 'solid', (230, 170, 60), None),
    'img/avatar-demo.png': (16, 16, 'dot', (220, 220, 230), (90, 60, 140)),
    'img/fabric-901-thumb.png': (16, 16, 'checker', (30, 45, 90), (50, 70, 130)),
    'img/fabric-901.png': (32, 32, 'checker', (30, 45, 90), (50, 70, 130)),
    'img/fabric-901-normal.png': (16, 16, 'stripes', (128, 128, 255), (110, 140, 250)),
    'img/fabric-902-thumb.png': (16, 16, 'stripes', (235, 225, 200), (215, 205, 180)),
    'img/fabric-902.png': (32, 32, 'stripes', (235, 225, 200), (215, 205, 180)),
    'img/decal-951-thumb.png': (16, 16, 'dot', (255, 255, 255), (240, 190, 20)),
    'img/decal-951.png': (32, 32, 'dot', (255, 255, 255), (240, 190, 20)),
    'img/decal-952-thumb.png': (16, 16, 'checker', (20, 20, 20), (250, 250, 250)),
    'img/decal-952.png': (32, 32, 'checker', (20, 20, 20), (250, 250, 250)),
    'img/acc-801-thumb.png': (16, 16, 'dot', (255, 255, 255), (107, 74, 43)),
    'img/acc-801.png': (16, 16, 'solid', (107, 74, 43), None),
    'img/acc-802-thumb.png': (16, 16, 'dot', (255, 255, 255), (242, 238, 228)),
    'img/acc-802.png': (16, 16, 'solid', (242, 238, 228), None),
    'img/acc-811-thumb.png': (16, 16, 'stripes', (176, 141, 60), (120, 95, 40)),
    'img/acc-811.png': (16, 16, 'stripes', (176, 141, 60), (120, 95, 40)),
    'img/comp-511.png': (16, 16, 'solid', (180, 180, 200), None),
    'img/comp-512.png': (16, 16, 'stripes', (180, 180, 200), (120, 120, 150)),
    'img/comp-521.png': (16, 16, 'solid', (200, 180, 180), None),
    'img/comp-522.png': (16, 16, 'stripes', (200, 180, 180), (150, 120, 120)),
    'img/comp-523.png': (16, 16, 'checker', (200, 180, 180), (150, 120, 120)),
    'mesh/706/knit-base.png': (16, 16, 'checker', (60, 80, 140), (80, 100, 160)),
}
PRODUCTS = {699: (120, 160, 90), 700: (60, 90, 160), 701: (230, 140, 160), 702: (225, 215, 190),
            703: (250, 210, 80), 704: (110, 90, 70), 705: (90, 130, 110), 706: (40, 55, 100)}
for pid, colour in PRODUCTS.items():
    IMAGES['img/product-%d.png' % pid] = (16, 16, 'stripes', colour, tuple(min(255, c + 60) for c in colour))

root = os.path.join(os.path.dirname(os.path.abspath(__file__)), 'files')
for name, (w, h, pattern, a, b) in IMAGES.items():
    path = os.path.join(root, name)
    os.makedirs(os.path.dirname(path), exist_ok=True)
    with open(path, 'wb') as f:
        f.write(png(w, h, PATTERNS[pattern](a, b)))
