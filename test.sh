#!/usr/bin/env bash
# Builds everything, starts the stand-in platform server that the tests call, runs the tests
# under Mono and stops the server again.
set -eu
cd "$(dirname "$0")"
export MONO_IOMAP=all
port=18080
dotnet build SelreTra.sln
dotnet stubs/PlatformServer/bin/Debug/net10.0/PlatformServer.dll --urls "http://127.0.0.1:$port" &
server=$!
trap 'kill $server' EXIT
for i in $(seq 60); do
    (echo > "/dev/tcp/127.0.0.1/$port") 2>/dev/null && break
    sleep 1
done
dotnet test tests/FennoLix.Tests --no-build
