#!/bin/bash
# The start: points scores.example at this machine (root), builds, starts the score server stand-in,
# runs the example and stops the server again.
set -euo pipefail
cd "$(dirname "$0")/.."
bash stubs/ScoreServer/setup.sh
dotnet build Game.slnx -v q -nologo > /dev/null
dotnet stubs/ScoreServer/bin/Debug/net10.0/ScoreServer.dll &
server=$!
trap 'kill $server' EXIT
until (exec 3<>/dev/tcp/127.0.0.1/443) 2> /dev/null; do sleep 0.2; done
dotnet example/bin/Debug/net10.0/Example.dll
