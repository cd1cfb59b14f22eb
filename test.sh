#!/bin/bash
# Installs what is missing (stubs/setup.sh, as root), builds, starts the stand-in certificate
# authority, runs all tests and stops the stand-in.
set -euo pipefail
cd "$(dirname "$0")"
bash stubs/setup.sh
dotnet build Security.slnx
dotnet build stubs/PkiServer
(cd stubs/PkiServer && exec dotnet bin/Debug/net10.0/PkiServer.dll) > stubs/pki/server.log 2>&1 &
server=$!
trap 'kill $server' EXIT
for attempt in $(seq 60); do
    (echo > /dev/tcp/127.0.0.1/8443) 2>/dev/null && break
    sleep 1
done
dotnet test Security.slnx --no-build
