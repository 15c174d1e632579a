#!/usr/bin/env bash
# The start: builds, runs the game server's stand-in on localhost:3000 (GAME_SERVER_PORT, with the content beside it: the SDK's schedule and rules) and the player against it.
# A given GAME_DATA_DIR is kept, so that a second run goes on from the first's saves.
set -euo pipefail
args=()
while [ $# -gt 0 ]; do
	if [ "$1" = --play ]; then args+=(--play "$(realpath "$2")"); shift 2; else args+=("$1"); shift; fi
done
cd "$(dirname "$0")/.."
export GAME_DATA_DIR="${GAME_DATA_DIR:-$(mktemp -d)}"
dotnet build Game.slnx -v q -nologo
# The server keeps its state beside the client's saves, as the real one keeps it between sessions.
port="${GAME_SERVER_PORT:-3000}"
log="$GAME_DATA_DIR/server.log"
rm -f "$log"
dotnet stubs/GameServer/bin/Debug/net10.0/GameServer.dll --port "$port" --content stubs/GameServer/Content --state "$GAME_DATA_DIR/server-state.json" > >(tee "$log") 2>&1 &
server=$!
trap 'kill $server' EXIT
# The client falls back to its own default address if the server does not answer, so wait until it says it listens
# (not by connecting: a connection made while .NET's listener starts can stop the server).
for _ in $(seq 100); do grep -q "listening on" "$log" 2>/dev/null && break; sleep 0.1; done
dotnet player/bin/Debug/net10.0/Player.dll --server "http://localhost:$port" "${args[@]}"
