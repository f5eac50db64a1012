#!/usr/bin/env bash
# Builds everything (the bridge API stand-in, both libraries, the example, the tests) and runs the
# tests under Mono with Xvfb. Prints "N passed, N failed" at the end; exits non-zero on a failure.
set -euo pipefail
cd "$(dirname "$0")"
sh stubs/build.sh
dotnet build nsDigitizer.sln -c Debug -nologo -v q
cd tests/bin
packages=$(dotnet nuget locals global-packages -l | sed -E 's/^global-packages: *//')
runner="$packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe"
log=$(mktemp)
set +e
MONO_IOMAP=all xvfb-run -a mono "$runner" nsTests.dll -nologo -parallel none | tee "$log"
rc=${PIPESTATUS[0]}
set -e
line=$(grep -aE "Total: [0-9]+, Errors: [0-9]+, Failed: [0-9]+, Skipped: [0-9]+" "$log" | tail -1)
if [ -z "$line" ]; then echo "0 passed, 1 failed"; exit 1; fi
t=$(sed -E 's/.*Total: ([0-9]+).*/\1/' <<<"$line"); e=$(sed -E 's/.*Errors: ([0-9]+).*/\1/' <<<"$line")
f=$(sed -E 's/.*Failed: ([0-9]+).*/\1/' <<<"$line"); s=$(sed -E 's/.*Skipped: ([0-9]+).*/\1/' <<<"$line")
echo "$((t - f - s)) passed, $((f + e)) failed"
exit $rc
