#!/usr/bin/env bash
# Stops the shop's servers stand-in that start.sh started.
here=$(cd "$(dirname "$0")" && pwd)
if [ -f "$here/bin/server.pid" ]; then
  kill "$(cat "$here/bin/server.pid")" 2>/dev/null || true
  rm -f "$here/bin/server.pid"
  sleep 0.5
fi
