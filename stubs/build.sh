#!/bin/sh
# Builds the Windows and card reader stand-in (winstub.c) into stubs/bin, under the names Mono
# looks for: libuser32.so, libwtsapi32.so and libfelicalib.so, links to one file.
set -e
cd "$(dirname "$0")"
mkdir -p bin
gcc -shared -fPIC -O2 -Wall -o bin/libwinstub.so winstub.c -lX11
for name in user32 wtsapi32 felicalib; do
    ln -sf libwinstub.so "bin/lib$name.so"
done
