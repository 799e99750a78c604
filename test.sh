#!/usr/bin/env bash
# Builds the solution and runs the tests under Mono (with Xvfb when there is no display).
# Prints the plain closing line "N passed, N failed" and exits non-zero on any failure.
set -euo pipefail
cd "$(dirname "$0")"
dotnet build AmazonScraper.sln -c Debug -nologo -v q
runner=$(ls "${NUGET_PACKAGES:-$HOME/.nuget/packages}"/xunit.runner.console/2.9.3/tools/net472/xunit.console.exe)
export MONO_IOMAP=all
x=""; [ -z "${DISPLAY:-}" ] && x="xvfb-run -a"
set +e
$x mono "$runner" tests/MiroLix.Tests/bin/Debug/net48/MiroLix.Tests.dll -noshadow -parallel none "$@" | tee /tmp/xunit.$$.log
rc=${PIPESTATUS[0]}
set -e
line=$(grep -E "=== TEST EXECUTION SUMMARY ===" -A3 /tmp/xunit.$$.log | grep -oE "Total: [0-9]+, Errors: [0-9]+, Failed: [0-9]+, Skipped: [0-9]+" | tail -1)
total=$(sed -E 's/Total: ([0-9]+).*/\1/' <<<"$line"); errors=$(sed -E 's/.*Errors: ([0-9]+).*/\1/' <<<"$line")
failed=$(sed -E 's/.*Failed: ([0-9]+).*/\1/' <<<"$line"); skipped=$(sed -E 's/.*Skipped: ([0-9]+).*/\1/' <<<"$line")
rm -f /tmp/xunit.$$.log
echo "$((total - failed - skipped)) passed, $((failed + errors)) failed, $skipped skipped"
[ "$rc" = 0 ] && [ "$failed" = 0 ] && [ "$errors" = 0 ]
