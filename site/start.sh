#!/usr/bin/env bash
# Starts the web site: builds the library into site/bin, starts the SQL Server stand-in,
# fastcgi-mono-server4 and nginx on 127.0.0.1, and prints the URL.   Stop it: site/start.sh --stop
# Ports: HTTP_PORT (nginx), FCGI_PORT (fastcgi-mono-server4), SQL_PORT (SQL Server stand-in),
# OUT_PORT/SMTP_PORT (WeChat/SMS/barcode and SMTP stand-in). The central-server stand-in is the app /central/.
set -euo pipefail
SITE=$(cd "$(dirname "$0")" && pwd)
ROOT=$(dirname "$SITE")
HTTP_PORT=${HTTP_PORT:-8480}
FCGI_PORT=${FCGI_PORT:-9480}
SQL_PORT=${SQL_PORT:-14480}
OUT_PORT=${OUT_PORT:-8481}
SMTP_PORT=${SMTP_PORT:-8425}
RUN=${RUN_DIR:-/tmp/melrabex-site}
SQL_SCHEMA=${SQL_SCHEMA:-$ROOT/src/Schema/MelraBex.sql}
export MONO_IOMAP=all

stop() {
    for name in nginx fastcgi sqlserver outside; do
        if [ -f "$RUN/$name.pid" ]; then
            kill "$(cat "$RUN/$name.pid")" 2>/dev/null || true
            rm -f "$RUN/$name.pid"
        fi
    done
}
wait_port() {
    for _ in $(seq 1 100); do
        (exec 3<>"/dev/tcp/127.0.0.1/$1") 2>/dev/null && return 0
        sleep 0.2
    done
    echo "nothing listens on 127.0.0.1:$1 ($2)" >&2; return 1
}

if [ "${1:-}" = "--stop" ]; then stop; exit 0; fi
stop
mkdir -p "$RUN/nginx-temp"

# The settings name the ports this site and its stand-ins listen on.
sed -i -E "s#(<SQLSERVER>127\.0\.0\.1,)[0-9]+#\1$SQL_PORT#" "$SITE/setting/AppCfg.dat"
sed -i -E "s#(http://127\.0\.0\.1:)[0-9]+(/central/CSLNService\.asmx)#\1$HTTP_PORT\2#; s#(value=\"http://127\.0\.0\.1:)[0-9]+(/sms/)?\"#\1$OUT_PORT\2\"#; s#(key=\"SMTPPort\" value=\")[0-9]+#\1$SMTP_PORT#" "$SITE/web.config"
export CENTRAL_CONNECTION="Data Source=127.0.0.1,$SQL_PORT;Initial Catalog=CSLNCentral;User ID=sa;Password=MelraBex"

# The library and its packages go to site/bin (its intermediate files stay out of src/obj).
dotnet build "$ROOT/src/MelraBex.csproj" -nologo -v:q -clp:ErrorsOnly -p:BaseIntermediateOutputPath="$RUN/obj/" -p:OutputPath="$SITE/bin/"

# SQL Server stand-in (stubs/sqlserver) with the schema of the main code.
dotnet build "$ROOT/stubs/sqlserver" -nologo -v:q -clp:ErrorsOnly
cat "$SQL_SCHEMA" "$ROOT/stubs/central/central.sql" > "$RUN/schema.sql"
mono "$ROOT/stubs/sqlserver/bin/Debug/net48/SqlServerStub.exe" "$SQL_PORT" "$RUN/schema.sql" "$RUN/sqldata" sa MelraBex \
    > "$RUN/sqlserver.log" 2>&1 &
echo $! > "$RUN/sqlserver.pid"
wait_port "$SQL_PORT" "SQL Server stand-in, see $RUN/sqlserver.log"

# Central server (stubs/central, hosted as /central/) and the WeChat/SMS/barcode/SMTP stand-in (stubs/outside).
dotnet build "$ROOT/stubs/central/CentralStub.csproj" -nologo -v:q
dotnet build "$ROOT/stubs/outside/OutsideStub.csproj" -nologo -v:q
mono "$ROOT/stubs/outside/bin/Debug/net48/OutsideStub.exe" "$OUT_PORT" "$SMTP_PORT" "$RUN/outside-data" > "$RUN/outside.log" 2>&1 &
echo $! > "$RUN/outside.pid"
wait_port "$OUT_PORT" "WeChat/SMS/barcode stand-in, see $RUN/outside.log"

cd "$SITE"    # LOGFILESPATH in web.config is relative to the site folder
fastcgi-mono-server4 /applications=/:"$SITE",/central/:"$ROOT/stubs/central" /socket=tcp:127.0.0.1:"$FCGI_PORT" \
    /logfile="$RUN/fastcgi.log" /loglevels=Standard > "$RUN/fastcgi.out" 2>&1 &
echo $! > "$RUN/fastcgi.pid"
wait_port "$FCGI_PORT" "fastcgi-mono-server4, see $RUN/fastcgi.out"

cat > "$RUN/nginx.conf" <<EOF
daemon off;
pid $RUN/nginx.run.pid;
error_log $RUN/nginx-error.log;
events { worker_connections 64; }
http {
    access_log $RUN/nginx-access.log;
    client_body_temp_path $RUN/nginx-temp/body;
    fastcgi_temp_path $RUN/nginx-temp/fastcgi;
    proxy_temp_path $RUN/nginx-temp/proxy;
    uwsgi_temp_path $RUN/nginx-temp/uwsgi;
    scgi_temp_path $RUN/nginx-temp/scgi;
    server {
        listen 127.0.0.1:$HTTP_PORT;
        root $SITE;
        location /central/ {
            root $ROOT/stubs;
            fastcgi_pass 127.0.0.1:$FCGI_PORT;
            include /etc/nginx/fastcgi_params;
            fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
            fastcgi_param PATH_INFO "";
        }
        location / {
            fastcgi_pass 127.0.0.1:$FCGI_PORT;
            include /etc/nginx/fastcgi_params;
            fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
            fastcgi_param PATH_INFO "";
        }
    }
}
EOF
nginx -c "$RUN/nginx.conf" -p "$RUN" -e "$RUN/nginx-error.log" > "$RUN/nginx.out" 2>&1 &
echo $! > "$RUN/nginx.pid"
wait_port "$HTTP_PORT" "nginx, see $RUN/nginx-error.log"
echo "http://127.0.0.1:$HTTP_PORT/HomePage.aspx"
