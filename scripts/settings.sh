# Settings of the start, stop and test commands; each can be overridden from the environment.
ROOT="$(cd "$(dirname "${BASH_SOURCE[0]}")/.." && pwd)"
# Web.config reads the settings that start.sh writes (token key, stand-in folders, connection
# strings) from $ROOT/run whichever RUN_DIR holds the data, logs and processes.
CONFIG_DIR="$ROOT/run"
: "${RUN_DIR:=$ROOT/run}"
: "${DB_PORT:=3307}"
: "${TEST_DB_PORT:=3308}"
: "${DB_USER:=selridex}"
: "${DB_PASSWORD:=selridex}"
: "${HTTP_PORT:=8080}"
: "${FASTCGI_PORT:=9000}"
: "${TEST_HTTP_PORT:=8081}"
: "${TEST_FASTCGI_PORT:=9001}"
export MONO_IOMAP=all
