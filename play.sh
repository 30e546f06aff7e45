#!/usr/bin/env bash
# Builds the game, starts the metrics server stand-in on 127.0.0.1 in the background, plays the
# game in the console (commands on stdin: click, type, key, wait, load, quit), then stops the server.
# Usage: ./play.sh [--url '<deep link>'] [--scene Dialogs] ...   (arguments go to the host)
# Environment: PORT (default 5080), DATA (default ./.data), SERVER_ARGS (e.g. "--min-version 9.0.0"),
# NO_SERVER=1 to play with no server running.
set -euo pipefail
cd "$(dirname "$0")"
PORT="${PORT:-5080}"
DATA="${DATA:-$PWD/.data}"
mkdir -p "$DATA"

for project in example/Example.csproj stubs/MetricsServer/MetricsServer.csproj; do
    if ! dotnet build "$project" -nologo -v q > "$DATA/build.log" 2>&1; then
        cat "$DATA/build.log" >&2
        exit 1
    fi
done

port_open() { (exec 3<>"/dev/tcp/127.0.0.1/$PORT") 2>/dev/null; }

if [ -z "${NO_SERVER:-}" ]; then
    if port_open; then
        echo "port $PORT is in use; set PORT to a free one" >&2
        exit 1
    fi
    # shellcheck disable=SC2086
    dotnet stubs/MetricsServer/bin/Debug/net10.0/MetricsServer.dll "$PORT" --state "$DATA/server_state.json" ${SERVER_ARGS:-} \
        > "$DATA/server.log" 2>&1 &
    SERVER_PID=$!
    trap 'kill "$SERVER_PID" 2>/dev/null; wait "$SERVER_PID" 2>/dev/null || true' EXIT
    for _ in $(seq 100); do
        port_open && break
        kill -0 "$SERVER_PID" 2>/dev/null || { cat "$DATA/server.log" >&2; exit 1; }
        sleep 0.1
    done
fi

dotnet example/bin/Debug/net10.0/Example.dll --server "http://127.0.0.1:$PORT" --data "$DATA" "$@"
