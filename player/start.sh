#!/usr/bin/env bash
# The start: builds, runs the game server's stand-in on localhost:3000 and the player against it.
set -euo pipefail
cd "$(dirname "$0")/.."
dotnet build Game.slnx -v q -nologo
dotnet stubs/GameServer/bin/Debug/net10.0/GameServer.dll --port 3000 &
server=$!
trap 'kill $server' EXIT
sleep 1
GAME_DATA_DIR="$(mktemp -d)" dotnet player/bin/Debug/net10.0/Player.dll --server http://localhost:3000 "$@"
