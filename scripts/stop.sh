#!/usr/bin/env bash
# Stops what scripts/start.sh started: nginx, fastcgi-mono-server4, the Windows-service stand-in
# and MariaDB.
set -uo pipefail
source "$(dirname "$0")/settings.sh"
[ -f "$RUN_DIR/nginx.pid" ] && nginx -c "$RUN_DIR/nginx.conf" -p "$RUN_DIR" -s quit 2>>"$RUN_DIR/logs/nginx-start.log"
if [ -f "$RUN_DIR/fastcgi.pid" ]; then
    pid="$(cat "$RUN_DIR/fastcgi.pid")"
    kill "$pid" 2>/dev/null
    for _ in $(seq 20); do kill -0 "$pid" 2>/dev/null || break; sleep 0.5; done
    kill -9 "$pid" 2>/dev/null
    rm -f "$RUN_DIR/fastcgi.pid"
fi
if [ -f "$RUN_DIR/windows-service.pid" ]; then
    kill -- -"$(cat "$RUN_DIR/windows-service.pid")" 2>/dev/null
    rm -f "$RUN_DIR/windows-service.pid"
fi
bash "$ROOT/scripts/db.sh" stop
echo "Back end stopped."
