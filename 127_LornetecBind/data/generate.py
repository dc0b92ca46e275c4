# Generates the embedded Unicode data files from Python's unicodedata tables (public Unicode data).
#   Find.CaseFolding.json: {"units": [[...]], "unicode": [[...]]} case-insensitive classes (size >= 2).
#     units:   ECMAScript non-unicode Canonicalize over UTF-16 units (toUpperCase when it is one unit,
#              and a non-ASCII unit never maps to ASCII).
#     unicode: simple case folding (a one-code-point casefold, else a one-code-point lowercase).
#   Normalization.json: {"decompositions": [[cp, d...]], "compatibility": [[cp, d...]],
#     "ranks": [[cp, ccc]], "composites": [[a, b, c]]} (full NFD/NFKD, canonical combining classes,
#     primary composites).
import json, sys, unicodedata as u
out = sys.argv[1]
def ch(c): return chr(c)
units = {}
for c in range(0x10000):
    if 0xD800 <= c <= 0xDFFF: key = c
    else:
        up = ch(c).upper()
        key = ord(up) if len(up) == 1 and not (c >= 128 and ord(up) < 128) else c
    units.setdefault(key, []).append(c)
uni = {}
for c in range(0x110000):
    if 0xD800 <= c <= 0xDFFF: continue
    f = ch(c).casefold()
    if len(f) != 1:
        f = ch(c).lower()
        if len(f) == 1: f = f.casefold() if len(f.casefold()) == 1 else f
    key = ord(f) if len(f) == 1 else c
    uni.setdefault(key, []).append(c)
fold = {"units": [g for g in units.values() if len(g) > 1], "unicode": [g for g in uni.values() if len(g) > 1]}
json.dump(fold, open(out + "/Find.CaseFolding.json", "w"), separators=(",", ":"))
dec, comp, ranks, composites = [], [], [], []
for c in range(0x110000):
    if 0xD800 <= c <= 0xDFFF: continue
    s = ch(c)
    d = u.normalize("NFD", s)
    if d != s: dec.append([c] + [ord(x) for x in d])
    k = u.normalize("NFKD", s)
    if k != s: comp.append([c] + [ord(x) for x in k])
    if u.combining(s): ranks.append([c, u.combining(s)])
    raw = u.decomposition(s)
    if raw and not raw.startswith("<"):
        parts = [int(x, 16) for x in raw.split()]
        if len(parts) == 2 and u.normalize("NFC", s) == s:
            composites.append([parts[0], parts[1], c])
json.dump({"decompositions": dec, "compatibility": comp, "ranks": ranks, "composites": composites},
          open(out + "/Normalization.json", "w"), separators=(",", ":"))
