#!/usr/bin/env bash
# Builds every part in the solution and runs all tests. Whatever the tests need (the stand-ins in
# stubs/) is built with the solution and started by the tests themselves.
set -euo pipefail
cd "$(dirname "$0")"

dotnet build CdbSystem.sln -c Debug -nologo -v minimal
out=$(mktemp)
status=0
dotnet test CdbSystem.sln -c Debug --no-build -nologo 2>&1 | tee "$out" || status=$?
# One closing line for the whole run: "N passed, N failed".
awk '/(Passed|Failed)!/ { gsub(",", ""); for (i = 1; i <= NF; i++) { if ($i == "Failed:") f += $(i+1); if ($i == "Passed:") p += $(i+1) } }
     END { printf "%d passed, %d failed\n", p, f }' "$out"
rm -f "$out"
exit $status
