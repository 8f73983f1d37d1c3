#!/usr/bin/env bash
# Builds every project and runs the tests (README: "Build and test") against a test instance of
# the back end that this script starts and stops: a fresh MariaDB on TEST_DB_PORT (and fresh file
# and service-state folders) and the API behind nginx on TEST_HTTP_PORT. A running back end must
# be stopped first, since both read the settings that start.sh writes into run/.
set -euo pipefail
source "$(dirname "$0")/settings.sh"
if [ -f "$RUN_DIR/fastcgi.pid" ] && kill -0 "$(cat "$RUN_DIR/fastcgi.pid")" 2>/dev/null; then
    echo "The back end is running; stop it first: bash scripts/stop.sh" >&2
    exit 1
fi
dotnet build "$ROOT/Selridex.slnx" -nologo
export RUN_DIR="$RUN_DIR/test" DB_PORT="$TEST_DB_PORT" HTTP_PORT="$TEST_HTTP_PORT" FASTCGI_PORT="$TEST_FASTCGI_PORT"
trap 'bash "$ROOT/scripts/stop.sh"' EXIT
rm -rf "$RUN_DIR/files" "$RUN_DIR/services"
FRESH=1 bash "$ROOT/scripts/start.sh"
SELRIDEX_URL="http://127.0.0.1:$HTTP_PORT/" dotnet test "$ROOT/Selridex.slnx" --no-build
