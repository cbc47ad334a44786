#!/bin/sh
# Stand-in for the remote-desktop client's virtual-channel driver: builds libvdmClientEntry.so into
# bin/ beside this script; the program's build copies it beside the program, where WelreVan.VCC.Channels's
# DllImport("vdmClientEntry") finds it by its name.
set -e
cd "$(dirname "$0")"
mkdir -p bin
gcc -shared -fPIC -O2 -Wall -o bin/libvdmClientEntry.so vdmClientEntry.c -lpthread
echo "built $(pwd)/bin/libvdmClientEntry.so"
