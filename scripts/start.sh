#!/usr/bin/env bash
# Starts the back end the way IIS served it, with nginx + fastcgi-mono-server4 in its place:
# MariaDB (scripts/db.sh), fastcgi-mono-server4 serving DORDANOR.Selridex.API on a loopback
# port, the Windows-service stand-in (stubs/WindowsService) and nginx on 127.0.0.1:$HTTP_PORT.
# Ports and folders are in scripts/settings.sh.
set -euo pipefail
source "$(dirname "$0")/settings.sh"
app="$ROOT/DORDANOR.Selridex.API"
mkdir -p "$CONFIG_DIR" "$RUN_DIR"/logs "$RUN_DIR"/nginx "$RUN_DIR"/files/{upload,export,download,version,ecsreport/Watcher}
[ -d "$RUN_DIR/services" ] || cp -r "$ROOT/stubs/ServiceController/sample-services" "$RUN_DIR/services"
[ -d "$RUN_DIR/files/source" ] || cp -r "$ROOT/DORDANOR.Selridex.Model/Database/sample-source" "$RUN_DIR/files/source"
# The mapping template that GET api/Segmen/DownloadTemplateMappingTable serves (PATHFOLDER_FILE_EXPORT).
cp -r "$ROOT/DORDANOR.Selridex.Model/Database/Template" "$RUN_DIR/files/export/"

dotnet build "$app/DORDANOR.Selridex.API.csproj" -v quiet -nologo
# The native stand-in of advapi32's service query (stubs/ServiceController/advapi32.c), which
# KillProcessExport calls through WindowsServiceUtility; fastcgi-mono-server4 finds it below.
mkdir -p "$RUN_DIR/lib"
gcc -shared -fPIC -o "$RUN_DIR/lib/libadvapi32.so" "$ROOT/stubs/ServiceController/advapi32.c"

# Settings that are not shipped: random keys for bearer tokens and stored data-source passwords
# (kept across starts), the folders of the stand-ins, and the connection strings of this MariaDB.
key_file="$CONFIG_DIR/access-token.key"
[ -f "$key_file" ] || head -c 32 /dev/urandom | base64 > "$key_file"
password_key_file="$CONFIG_DIR/data-source-password.key"
[ -f "$password_key_file" ] || head -c 32 /dev/urandom | base64 > "$password_key_file"
cat > "$CONFIG_DIR/appSettings.config" <<XML
<appSettings>
  <add key="AccessTokenKey" value="$(cat "$key_file")" />
  <add key="DataSourcePasswordKey" value="$(cat "$password_key_file")" />
  <add key="DirectoryFile" value="$ROOT/stubs/AccountManagement/sample-directory.txt" />
  <add key="ServiceControlStatePath" value="$RUN_DIR/services" />
</appSettings>
XML
connection="Server=127.0.0.1;Port=$DB_PORT;Database=dbo;User ID=$DB_USER;Password=$DB_PASSWORD;"
cat > "$CONFIG_DIR/connectionStrings.config" <<XML
<connectionStrings>
  <add name="SelridexEntities" connectionString="$connection" providerName="MySqlConnector" />
  <add name="DefaultConnection" connectionString="$connection" providerName="MySqlConnector" />
</connectionStrings>
XML

bash "$ROOT/scripts/db.sh" start

if ! { [ -f "$RUN_DIR/fastcgi.pid" ] && kill -0 "$(cat "$RUN_DIR/fastcgi.pid")" 2>/dev/null; }; then
    cd "$ROOT"
    LD_LIBRARY_PATH="$RUN_DIR/lib" nohup fastcgi-mono-server4 /applications=/:"$app" /socket=tcp:127.0.0.1:"$FASTCGI_PORT" \
        /logfile="$RUN_DIR/logs/fastcgi.log" >"$RUN_DIR/logs/fastcgi.out" 2>&1 &
    echo $! > "$RUN_DIR/fastcgi.pid"
fi
# The Windows-service stand-in (stubs/WindowsService): works while stubs/ServiceController says that
# the WindowsServiceName service is Running; started again when its process is killed, as the
# Windows service manager starts a killed service that is restarted. The loop leads a process group
# of its own (setsid), which stop.sh ends whole.
if ! { [ -f "$RUN_DIR/windows-service.pid" ] && kill -0 "$(cat "$RUN_DIR/windows-service.pid")" 2>/dev/null; }; then
    nohup setsid bash -c 'while :; do mono "$0"; sleep 1; done' "$ROOT/stubs/WindowsService/bin/WindowsService.exe" \
        >"$RUN_DIR/logs/windows-service.log" 2>&1 &
    echo $! > "$RUN_DIR/windows-service.pid"
fi
sed -e "s|@RUN_DIR@|$RUN_DIR|g" -e "s|@APP_DIR@|$app|g" -e "s|@HTTP_PORT@|$HTTP_PORT|g" \
    -e "s|@FASTCGI_PORT@|$FASTCGI_PORT|g" "$ROOT/scripts/nginx.conf" > "$RUN_DIR/nginx.conf"
if ! { [ -f "$RUN_DIR/nginx.pid" ] && kill -0 "$(cat "$RUN_DIR/nginx.pid")" 2>/dev/null; }; then
    nginx -c "$RUN_DIR/nginx.conf" -p "$RUN_DIR" </dev/null >>"$RUN_DIR/logs/nginx-start.log" 2>&1
fi

# The first request starts the application (OWIN start-up, Autofac, OData model).
for _ in $(seq 120); do
    code=$(curl -s -o /dev/null -w '%{http_code}' "http://127.0.0.1:$HTTP_PORT/api/Account/Ping" || true)
    [ "$code" = 401 ] && break
    sleep 1
done
echo "Back end: http://127.0.0.1:$HTTP_PORT/ (api/..., odata/..., signalr/...); stop it with: bash scripts/stop.sh"
