#!/usr/bin/env bash
# Builds the stand-ins into stubs/bin: the native driver stand-ins with gcc, the scan utility
# stand-in with dotnet.
set -euo pipefail
cd "$(dirname "$0")"
mkdir -p bin
gcc -shared -fPIC -o bin/libkernel32.so kernel32.c -ldl
gcc -shared -fPIC -o bin/libISE.so ise.c
gcc -shared -fPIC -o bin/UIC.dll uic.c
dotnet build ScanUtility -c Release -o bin -nologo -v q
