#!/usr/bin/env bash
# Starts the stand-ins of stubs/ on loopback (the ports the first-run setup suggests), then the program.
set -euo pipefail
cd "$(dirname "$0")"
dotnet build JalteTia.slnx -v q
pids=()
trap 'kill "${pids[@]}" 2>/dev/null || true' EXIT
dotnet run --no-build --project stubs/SdcStandIn -- --urls http://127.0.0.1:8888 & pids+=($!)
dotnet run --no-build --project stubs/PrinterStandIn -- --out standin-output --smtp 2525 9100 9101 9102 & pids+=($!)
dotnet run --no-build --project stubs/SyncStandIn -- --urls http://127.0.0.1:8443 --code ABC-123-XYZ --out standin-output/sync-backups & pids+=($!)
sleep 3
if [ -n "${DISPLAY:-}" ]; then
  dotnet run --no-build --project JalteTia/JalteTia.csproj
else
  xvfb-run -a dotnet run --no-build --project JalteTia/JalteTia.csproj
fi
