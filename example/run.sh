#!/usr/bin/env bash
# Starts the example from its output folder, as the controls read their settings files from the
# current directory. Builds first (the stand-in for the bridge API, then the example and the
# libraries, incrementally); then runs on the desktop when DISPLAY is set, else under Xvfb.
# PLXSTUB_DEVICES may name a device file for the stand-in (see stubs/README.md).
set -euo pipefail
cd "$(dirname "$0")"
[ -f ../stubs/bin/libplxstub631.so ] || sh ../stubs/build.sh
dotnet build Example.csproj -nologo -v q
cd bin
export MONO_IOMAP=all
if [ -n "${DISPLAY:-}" ]; then exec mono Example.exe "$@"; else exec xvfb-run -a mono Example.exe "$@"; fi
