#!/bin/sh
# Builds the receiver stand-in (ReceiverDevice.c) into libPridanor.Receiver.Secure.Core.so, the file
# Mono loads for the DllImport name "Pridanor.Receiver.Secure.Core.dll". Usage: build.sh [output-dir]
set -e
here=$(cd "$(dirname "$0")" && pwd)
out=${1:-$here/bin}
lib=$out/libPridanor.Receiver.Secure.Core.so
mkdir -p "$out"
if [ ! -f "$lib" ] || [ "$here/ReceiverDevice.c" -nt "$lib" ]; then
    ${CC:-gcc} -std=gnu11 -O2 -Wall -shared -fPIC -pthread -fvisibility=hidden -o "$lib.$$" "$here/ReceiverDevice.c"
    mv -f "$lib.$$" "$lib"
fi
