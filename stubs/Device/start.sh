#!/usr/bin/env bash
# Starts the server stand-in and the app on the device. The app's data (telletia.db3) lives in the
# folder given as the first argument (default .device/); the server's log goes there as server.log.
set -e
root=$(cd "$(dirname "$0")/../.." && pwd)
data=$(mkdir -p "${1:-$root/.device}" && cd "${1:-$root/.device}" && pwd)
port=${PORT:-8470}
dotnet build -v q -nologo "$root/stubs/Device/Device.csproj" >/dev/null
dotnet build -v q -nologo "$root/stubs/Server/Server.csproj" >/dev/null
mono "$root/stubs/Server/bin/Debug/net48/Server.exe" "$port" >>"$data/server.log" 2>&1 &
server=$!
trap 'kill $server 2>/dev/null' EXIT
until (exec 3<>/dev/tcp/127.0.0.1/$port) 2>/dev/null; do sleep 0.2; done
HOME="$data" TELLETIA_SERVER="http://127.0.0.1:$port/" mono "$root/stubs/Device/bin/Debug/net48/Device.exe"
