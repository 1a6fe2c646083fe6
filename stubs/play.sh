#!/bin/sh
# Plays the game in the terminal: starts the configuration server stand-in, runs the example with
# http_proxy pointed at it (the game keeps its own configuration URLs), and stops the server after.
cd "$(dirname "$0")/.." || exit 1
dotnet build example -v q -nologo >/dev/null || exit 1
python3 stubs/config-server.py &
server=$!
trap 'kill $server' EXIT
sleep 0.5
http_proxy=http://127.0.0.1:8642 dotnet example/bin/Debug/net10.0/Example.dll
