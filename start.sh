#!/usr/bin/env bash
# Starts the game: builds, starts the server stand-in on a free port of 127.0.0.1 (its files in
# run/), then runs the host, which reads typed commands from standard input (see README.md).
# Extra arguments go to the host (e.g. --dev); SAVE_DIR sets the save folder (default run/save).
set -euo pipefail
cd "$(dirname "$0")"
mkdir -p run
if ! dotnet build Neon.slnx -nologo -v q > run/build.log 2>&1; then
	cat run/build.log >&2
	exit 1
fi

port=$((20000 + RANDOM % 20000))
while (exec 3<>"/dev/tcp/127.0.0.1/$port") 2>/dev/null; do port=$((20000 + RANDOM % 20000)); done

rm -f run/cert.b64
mono stubs/Server/bin/Debug/net48/Server.exe "$port" stubs/Server/config.json stubs/Server/grants.json run/ \
	< /dev/null > run/server.log 2>&1 &
server=$!
trap 'kill "$server" 2> /dev/null || true' EXIT
trap 'exit 130' INT TERM
for _ in $(seq 300); do
	[ -s run/cert.b64 ] && grep -q "^listening on" run/server.log && break
	kill -0 "$server" 2> /dev/null || { cat run/server.log >&2; exit 1; }
	sleep 0.1
done
[ -s run/cert.b64 ] || { echo "start.sh: the server stand-in did not start" >&2; exit 1; }

mono host/bin/Debug/net48/Host.exe --api "http://127.0.0.1:$port/" --cert run/cert.b64 --save "${SAVE_DIR:-run/save}" "$@"
