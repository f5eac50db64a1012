#!/bin/sh
# Builds the stand-in for the PCI bridge vendor's API DLLs (for running without the boards):
# one library per DLL name, from plxstub.c, into the folder given as $1 (default stubs/bin).
# nsNorriRix.dll.config maps PlxAPI35/PlxApi44/PlxApi521/PlxApi631/PlxApi710 to these files.
set -e
here=$(cd "$(dirname "$0")" && pwd)
out=${1:-$here/bin}
mkdir -p "$out"
for api in 35 44 521 631 710; do
	gcc -shared -fPIC -O2 -Wall -DPLXSTUB_API=$api -o "$out/libplxstub$api.so" "$here/plxstub.c" -lpthread
done
