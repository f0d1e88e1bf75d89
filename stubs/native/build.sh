#!/bin/sh
# Builds the C stand-ins of OpendTect's native libraries (ODBind.dll, alroRioCommon.dll) and of the two
# kernel32.dll calls, into stubs/native/out (with galvoVan.dll.config, the Mono dllmap), and puts the two
# OpendTect libraries into the stand-in OpendTect installation's bin folder (stubs/OpendTect/bin/win64/Release).
# Usage: build.sh [DIR...]   also copies stubs/native/out/* into each DIR (a folder holding galvoVan.dll).
# Files are replaced only when changed, and by renaming, so that a running program keeps the one it loaded.
set -e
here=$(cd "$(dirname "$0")" && pwd)
out="$here/out"
inst="$here/../OpendTect/bin/win64/Release"

put() # put FILE DIR
{
	if ! cmp -s "$1" "$2/$(basename "$1")"; then
		cp "$1" "$2/.$(basename "$1").$$"
		mv -f "$2/.$(basename "$1").$$" "$2/$(basename "$1")"
	fi
}

mkdir -p "$out"
tmp=$(mktemp -d)
trap 'rm -rf "$tmp"' EXIT
gcc -shared -fPIC -O2 -Wall -Wno-format-truncation -o "$tmp/ODBind.dll" "$here/ODBind.c"
gcc -shared -fPIC -O2 -Wall -Wno-format-truncation -o "$tmp/alroRioCommon.dll" "$here/alroRioCommon.c"
gcc -shared -fPIC -O2 -Wall -Wno-format-truncation -o "$tmp/libkernel32.so" "$here/kernel32.c"
cp "$here/galvoVan.dll.config" "$tmp/"
for f in "$tmp"/*; do put "$f" "$out"; done
put "$out/ODBind.dll" "$inst"
put "$out/alroRioCommon.dll" "$inst"
for dir in "$@"; do
	mkdir -p "$dir"
	for f in "$out"/*; do put "$f" "$dir"; done
done
