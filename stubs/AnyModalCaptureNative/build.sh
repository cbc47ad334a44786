#!/bin/sh
# Stand-in for the speech engine's native library: builds libAnyModalCaptureCLR.so into bin/ beside
# this script, where the engine stand-in (stubs/AnyModalCaptureEngine/NativeLibraryResolver.cs) looks
# for it (it also looks next to Interop.AnyModalCaptureCLR.dll and in the path named by
# ANY_MODAL_CAPTURE_CLR).
set -e
cd "$(dirname "$0")"
mkdir -p bin
gcc -shared -fPIC -O2 -Wall -o bin/libAnyModalCaptureCLR.so AnyModalCaptureCLR.c -lpthread
echo "built $(pwd)/bin/libAnyModalCaptureCLR.so"
