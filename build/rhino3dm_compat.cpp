// Stand-ins for what Rhino3dm's linux-arm64 librhino3dm_native.so imports from glibc 2.38 /
// GLIBCXX_3.4.32 and an older (Debian 12: glibc 2.36, GCC 12) system lacks. Built by
// build/rhino3dm-native.sh into librhino3dm_compat.so beside the patched library.
// The C23 variants differ only in accepting 0b binary prefixes / %b, which nothing here relies on.
#include <cstdarg>
#include <cstdio>
#include <cstdlib>
#include <cwchar>
#include <iostream>  // constructs std::ios_base::Init, as ios_base_library_init() ensures

namespace std { void ios_base_library_init() {} }

#define STRTO(n, T, C, f) extern "C" T __isoc23_##n(const C *s, C **e, int b) { return f(s, e, b); }
STRTO(strtol, long, char, strtol)
STRTO(strtoul, unsigned long, char, strtoul)
STRTO(strtoll, long long, char, strtoll)
STRTO(strtoull, unsigned long long, char, strtoull)
STRTO(wcstol, long, wchar_t, wcstol)
STRTO(wcstoul, unsigned long, wchar_t, wcstoul)
STRTO(wcstoll, long long, wchar_t, wcstoll)
STRTO(wcstoull, unsigned long long, wchar_t, wcstoull)

#define VSCAN(n, S, C, f) extern "C" int __isoc23_##n(S s, const C *fmt, va_list a) { return f(s, fmt, a); }
#define SCAN(n, S, C, f) extern "C" int __isoc23_##n(S s, const C *fmt, ...) \
  { va_list a; va_start(a, fmt); int r = f(s, fmt, a); va_end(a); return r; }
VSCAN(vsscanf, const char *, char, vsscanf)
VSCAN(vfscanf, FILE *, char, vfscanf)
VSCAN(vswscanf, const wchar_t *, wchar_t, vswscanf)
VSCAN(vfwscanf, FILE *, wchar_t, vfwscanf)
SCAN(sscanf, const char *, char, vsscanf)
SCAN(fscanf, FILE *, char, vfscanf)
SCAN(swscanf, const wchar_t *, wchar_t, vswscanf)
SCAN(fwscanf, FILE *, wchar_t, vfwscanf)
extern "C" int __isoc23_vscanf(const char *f, va_list a) { return vscanf(f, a); }
extern "C" int __isoc23_scanf(const char *f, ...) { va_list a; va_start(a, f); int r = vscanf(f, a); va_end(a); return r; }
extern "C" int __isoc23_vwscanf(const wchar_t *f, va_list a) { return vwscanf(f, a); }
extern "C" int __isoc23_wscanf(const wchar_t *f, ...) { va_list a; va_start(a, f); int r = vwscanf(f, a); va_end(a); return r; }
