#!/usr/bin/env bash
# Starts the program: builds it, runs the backend stand-in in the background, then the phone (the device
# stand-in) with the app; the backend stops when the phone quits. Arguments go to the phone (--tablet, --data DIR).
set -euo pipefail
cd "$(dirname "$0")"
dotnet build MellaTec.slnx -nologo -v q
dotnet stubs/ApiServer/bin/Debug/net10.0/ApiServer.dll > /tmp/mellatec-api.log 2>&1 &
api=$!
trap 'kill $api 2>/dev/null' EXIT
for _ in $(seq 50); do (exec 3<>/dev/tcp/127.0.0.1/5080) 2>/dev/null && break; sleep 0.2; done
dotnet stubs/Device/bin/Debug/net10.0/MellaTec.Device.dll --app MellaTecDroid/bin/Debug/net10.0/MellaTecDroid.dll "$@"
