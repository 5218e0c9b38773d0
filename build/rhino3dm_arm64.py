#!/usr/bin/env python3
"""Make Rhino3dm's linux-arm64 librhino3dm_native.so load on glibc < 2.38 (Debian 12).
usage: rhino3dm_arm64.py SRC.so OUTDIR   (needs g++ and patchelf; see Directory.Build.targets)
1. marks the version needs GLIBC_2.38 / GLIBCXX_3.4.32 weak (Vernaux vna_flags |= VER_FLG_WEAK),
   so ld.so does not refuse the library, and binds libm's fmod@GLIBC_2.38 to fmod@GLIBC_2.17;
2. builds librhino3dm_compat.so (rhino3dm_compat.cpp: __isoc23_* and std::ios_base_library_init)
   and makes the library need it, found through RUNPATH $ORIGIN."""
import os, re, struct, subprocess, sys

WEAK = {b'GLIBC_2.38', b'GLIBCXX_3.4.32'}
src, out = sys.argv[1], sys.argv[2]
os.makedirs(out, exist_ok=True)
b = bytearray(open(src, 'rb').read())
assert b[:4] == b'\x7fELF' and b[4] == 2 and b[5] == 1, 'want ELF64 little-endian'
shoff, = struct.unpack_from('<Q', b, 0x28)
shentsize, shnum = struct.unpack_from('<HH', b, 0x3a)
sh = [struct.unpack_from('<IIQQQQIIQQ', b, shoff + i * shentsize) for i in range(shnum)]
vr = next(s for s in sh if s[1] == 0x6ffffffe)          # SHT_GNU_verneed
strtab = sh[vr[6]][4]                                     # its sh_link: .dynstr offset
name = lambda o: bytes(b[strtab + o:b.index(b'\0', strtab + o)])
off, weakened, libm = vr[4], [], {}
for _ in range(vr[7]):                                    # sh_info = number of Verneed entries
    _, cnt, file, aux, nxt = struct.unpack_from('<HHIII', b, off)
    a = off + aux
    for _ in range(cnt):
        _, flags, other, nm, anext = struct.unpack_from('<IHHII', b, a)
        if name(nm) in WEAK:
            struct.pack_into('<H', b, a + 4, flags | 2)    # VER_FLG_WEAK
            weakened.append(name(nm).decode())
        if name(file) == b'libm.so.6':
            libm[name(nm)] = other
        a += anext
    off += nxt
# libm's GLIBC_2.38 symbols (fmod: only its errno wrapper changed) would still be unresolved: point them at GLIBC_2.17
vs = next(s for s in sh if s[1] == 0x6fffffff)          # SHT_GNU_versym, one u16 per .dynsym entry
for i in range(vs[4], vs[4] + vs[5], 2):
    if b[i:i + 2] == struct.pack('<H', libm.get(b'GLIBC_2.38', -1)):
        b[i:i + 2] = struct.pack('<H', libm[b'GLIBC_2.17'])
dst, shim = (os.path.join(out, f'librhino3dm_{n}.so') for n in ('native', 'compat'))
tmp = f'.{os.getpid()}.tmp'                               # builds in parallel may run this at once
open(dst + tmp, 'wb').write(b)
subprocess.run(['g++', '-shared', '-fPIC', '-O2', '-o', shim + tmp,
                os.path.join(os.path.dirname(os.path.abspath(__file__)), 'rhino3dm_compat.cpp')], check=True)
missing = set(re.findall(rb'__isoc23_\w+', b)) - set(re.findall(rb'__isoc23_\w+', open(shim + tmp, 'rb').read()))
assert not missing, f'compat shim lacks {missing}'
for args in (['--add-needed', 'librhino3dm_compat.so'], ['--set-rpath', '$ORIGIN']):  # one per call: some patchelf mix them up
    subprocess.run(['patchelf', *args, dst + tmp], check=True)
os.replace(shim + tmp, shim)
os.replace(dst + tmp, dst)
print(f'rhino3dm_arm64: weakened {sorted(set(weakened))}; {dst} needs librhino3dm_compat.so')
