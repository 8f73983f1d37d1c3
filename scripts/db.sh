#!/usr/bin/env bash
# Starts or stops the private MariaDB that stands in for SQL Server (MSSQL sql_mode, loopback
# only). A new data folder gets the databases dbo and APP, the database user and the schema and
# seed of DORDANOR.Selridex.Model/Database, and the sample source database `sample` (read-only
# for the database user).
#   scripts/db.sh start|stop      DB_DIR (default $RUN_DIR/db) and DB_PORT choose the instance;
#                                 FRESH=1 starts from an empty data folder.
set -euo pipefail
source "$(dirname "$0")/settings.sh"
: "${DB_DIR:=$RUN_DIR/db}"
socket="$DB_DIR/mariadb.sock"
client=(mariadb --no-defaults --socket="$socket" -u "$(id -un)")

case "${1:-}" in
start)
    if [ -S "$socket" ] && mariadb-admin --no-defaults --socket="$socket" -u "$(id -un)" ping >/dev/null 2>&1; then
        echo "MariaDB already runs on port $DB_PORT"; exit 0
    fi
    [ "${FRESH:-0}" = 1 ] && rm -rf "$DB_DIR"
    fresh=0
    if [ ! -d "$DB_DIR/data" ]; then
        mkdir -p "$DB_DIR/data" "$RUN_DIR/logs"
        mariadb-install-db --no-defaults --datadir="$DB_DIR/data" --user="$(id -un)" >"$DB_DIR/install.log" 2>&1
        fresh=1
    fi
    mkdir -p "$RUN_DIR/logs"
    mariadbd --no-defaults --user="$(id -un)" --datadir="$DB_DIR/data" --socket="$socket" \
        --pid-file="$DB_DIR/mariadb.pid" --port="$DB_PORT" --bind-address=127.0.0.1 \
        --sql-mode=MSSQL --character-set-server=utf8mb4 --collation-server=utf8mb4_general_ci \
        --log-error="$DB_DIR/mariadb.err" >/dev/null 2>&1 &
    for _ in $(seq 60); do
        mariadb-admin --no-defaults --socket="$socket" -u "$(id -un)" ping >/dev/null 2>&1 && break
        sleep 0.5
    done
    if [ "$fresh" = 1 ]; then
        "${client[@]}" <<SQL
CREATE DATABASE dbo;
CREATE DATABASE APP;
CREATE USER '$DB_USER'@'127.0.0.1' IDENTIFIED BY '$DB_PASSWORD';
GRANT ALL ON dbo.* TO '$DB_USER'@'127.0.0.1';
GRANT ALL ON APP.* TO '$DB_USER'@'127.0.0.1';
CREATE DATABASE sample;
GRANT SELECT ON sample.* TO '$DB_USER'@'127.0.0.1';
SQL
        "${client[@]}" < "$ROOT/DORDANOR.Selridex.Model/Database/schema.sql"
        sed "s|@RUN_DIR@|$RUN_DIR|g" "$ROOT/DORDANOR.Selridex.Model/Database/seed.sql" | "${client[@]}"
        "${client[@]}" < "$ROOT/DORDANOR.Selridex.Model/Database/sample-source.sql"
    fi
    echo "MariaDB runs on 127.0.0.1:$DB_PORT (data in $DB_DIR)"
    ;;
stop)
    if [ -f "$DB_DIR/mariadb.pid" ]; then
        kill "$(cat "$DB_DIR/mariadb.pid")" 2>/dev/null || true
        for _ in $(seq 60); do [ -f "$DB_DIR/mariadb.pid" ] || break; sleep 0.5; done
    fi
    ;;
*)
    echo "usage: $0 start|stop" >&2; exit 2
    ;;
esac
