#!/usr/bin/env bash
# Builds every part in the solution and runs all tests. Whatever the tests need (the stand-ins in
# stubs/) is built with the solution; the tests start them themselves.
set -euo pipefail
cd "$(dirname "$0")"

dotnet build CdbSystem.sln -c Debug -nologo -v minimal

# The SQL Server stand-in answers with TLS (the services' connection strings say Encrypt=True):
# make its certificate and have this machine trust it (needs root, as in CI).
crt=$(dotnet stubs/SqlServerStandIn/bin/Debug/net10.0/SqlServerStandIn.dll --make-cert)
if ! cmp -s "$crt" /usr/local/share/ca-certificates/cdb-sqlstandin.crt; then
    sudo=""; [ "$(id -u)" = 0 ] || sudo=sudo
    $sudo cp "$crt" /usr/local/share/ca-certificates/cdb-sqlstandin.crt
    $sudo update-ca-certificates >/dev/null
fi
out=$(mktemp)
status=0
dotnet test CdbSystem.sln -c Debug --no-build -nologo 2>&1 | tee "$out" || status=$?
# One closing line for the whole run: "N passed, N failed".
awk '/(Passed|Failed)!/ { gsub(",", ""); for (i = 1; i <= NF; i++) { if ($i == "Failed:") f += $(i+1); if ($i == "Passed:") p += $(i+1) } }
     END { printf "%d passed, %d failed\n", p, f }' "$out"
rm -f "$out"
exit $status
