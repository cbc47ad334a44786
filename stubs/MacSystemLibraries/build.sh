#!/bin/sh
# Stand-in for the macOS system libraries: builds libMacSystemLibraries.so into bin/ beside this
# script, where the Xamarin.Mac stand-in looks for it (it also looks next to Xamarin.Mac.dll and
# in the path named by MAC_SYSTEM_LIBRARIES).
set -e
cd "$(dirname "$0")"
mkdir -p bin
gcc -shared -fPIC -O2 -Wall -o bin/libMacSystemLibraries.so MacSystemLibraries.c -lpthread
echo "built $(pwd)/bin/libMacSystemLibraries.so"
