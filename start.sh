#!/usr/bin/env bash
# The start: builds, starts the server stand-in (stubs/Server) on 127.0.0.1, keeping its state
# beside the phone's data, and then the phone stand-in (stubs/Phone) running the app; type
# commands at the phone's screen.
set -euo pipefail
cd "$(dirname "$0")"
dotnet build SelriVio.sln -nologo -v q >&2
port=${SELRIVIO_SERVER_PORT:-5080}
data=${SELRIVIO_DATA_DIR:-$PWD/phone-data}
mkdir -p "$data"
dotnet stubs/Server/bin/Debug/net10.0/SelriVio.Server.dll "$port" "$data/server-state.json" >/dev/null &
server=$!
trap 'kill $server 2>/dev/null' EXIT
until (exec 3<>/dev/tcp/127.0.0.1/"$port") 2>/dev/null; do sleep 0.2; done
SELRIVIO_SERVER=http://127.0.0.1:$port SELRIVIO_DATA_DIR=$data \
    dotnet stubs/Phone/bin/Debug/net10.0/SelriVio.Phone.dll
