#!/usr/bin/env bash
# Starts the program: the backend stand-in on 127.0.0.1 and the phone's launcher, which runs MainActivity
# and shows the screen on this terminal (commands on standard input, listed at start).
# Usage: ./start.sh [--google ACCOUNT] [--facebook ACCOUNT] [--photo FILE] [--groupid ID] [--network on|off]
# (PORT=5080 by default; the app's files go to $APP_HOME, ./.phone by default; the backend keeps its data in
# $BACKEND_HOME, ./.backend by default)
set -euo pipefail
cd "$(dirname "$0")"
PORT="${PORT:-5080}"
dotnet build GroupDiscount.sln -v q -nologo >/dev/null
mkdir -p "${BACKEND_HOME:-.backend}"
dotnet stubs/Backend/bin/Debug/net10.0/GroupDiscount.Backend.dll --urls "http://127.0.0.1:$PORT" --data "$(cd "${BACKEND_HOME:-.backend}" && pwd)" >/dev/null &
BACKEND=$!
trap 'kill $BACKEND 2>/dev/null; wait $BACKEND 2>/dev/null' EXIT
for _ in $(seq 50); do curl -s -o /dev/null "http://127.0.0.1:$PORT/" && break; sleep 0.2; done
mkdir -p "${APP_HOME:-.phone}"
GROUPDISCOUNT_BACKEND_URL="http://127.0.0.1:$PORT" GROUPDISCOUNT_HOME="$(cd "${APP_HOME:-.phone}" && pwd)" \
  dotnet stubs/Android/Launcher/bin/Debug/net10.0/GroupDiscount.Launcher.dll "$@"
