#!/usr/bin/env bash
# The start: builds, runs the game server's stand-in on localhost:3000 and the player against it.
set -euo pipefail
cd "$(dirname "$0")/.."
dotnet build Game.slnx -v q -nologo
dotnet stubs/GameServer/bin/Debug/net10.0/GameServer.dll --port 3000 &
server=$!
trap 'kill $server' EXIT
# The client falls back to its own default address if the server does not answer, so wait for it.
for _ in $(seq 100); do (exec 3<>/dev/tcp/127.0.0.1/3000) 2>/dev/null && break; sleep 0.1; done
GAME_DATA_DIR="$(mktemp -d)" dotnet player/bin/Debug/net10.0/Player.dll --server http://localhost:3000 "$@"
