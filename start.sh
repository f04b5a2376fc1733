#!/usr/bin/env bash
# Builds, starts the stand-in vault server (stubs/) on 127.0.0.1:5080 in the background and opens
# pwsh with the module imported; the stand-in stops when pwsh exits.
set -euo pipefail
cd "$(dirname "$0")"
dotnet build Security.slnx
dotnet tool restore
dotnet stubs/bin/Debug/net10.0/VaultStandIn.dll > "${TMPDIR:-/tmp}/vault-stand-in.log" 2>&1 &
trap 'kill $!' EXIT
dotnet pwsh -NoExit -c 'Import-Module ./src/bin/Debug/net10.0/Security.dll'
