#!/bin/sh
# Builds the C stand-ins of OpendTect's native libraries (ODBind.dll, alroRioCommon.dll) and of the two
# kernel32.dll calls, into stubs/native/out (with galvoVan.dll.config, the Mono dllmap), and puts the two
# OpendTect libraries into the stand-in OpendTect installation's bin folder (stubs/OpendTect/bin/win64/Release).
# Usage: build.sh [DIR...]   also copies stubs/native/out/* into each DIR (a folder holding galvoVan.dll).
set -e
here=$(cd "$(dirname "$0")" && pwd)
out="$here/out"
inst="$here/../OpendTect/bin/win64/Release"
mkdir -p "$out"
gcc -shared -fPIC -O2 -Wall -Wno-format-truncation -o "$out/ODBind.dll" "$here/ODBind.c"
gcc -shared -fPIC -O2 -Wall -Wno-format-truncation -o "$out/alroRioCommon.dll" "$here/alroRioCommon.c"
gcc -shared -fPIC -O2 -Wall -Wno-format-truncation -o "$out/libkernel32.so" "$here/kernel32.c"
cp "$here/galvoVan.dll.config" "$out/"
cp "$out/ODBind.dll" "$out/alroRioCommon.dll" "$inst/"
for dir in "$@"; do
	mkdir -p "$dir"
	cp "$out"/* "$dir"/
done
