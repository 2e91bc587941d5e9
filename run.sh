#!/usr/bin/env bash
# Builds the site and runs it on 127.0.0.1 behind nginx + fastcgi-mono-server4, with the
# stand-ins for SQL Server (stubs/SqlServer) and for the mail server (stubs/smtp).
#   ./run.sh start   start everything, print the address, run until Ctrl+C
#   ./run.sh test    start everything on a fresh database and mailbox, run the tests, stop
set -euo pipefail
cd "$(dirname "$0")"
ROOT=$PWD STATE=$PWD/.run HTTP_PORT=${HTTP_PORT:-8080} FCGI_PORT=9000 SQL_PORT=14330 SMTP_PORT=2525
mode=${1:-start}

pids=()
stop() { for p in "${pids[@]}"; do kill "$p" 2>/dev/null || true; done; wait 2>/dev/null || true; }
trap stop EXIT INT TERM

# waits until the log file $1 holds the text $2
wait_for() { for _ in $(seq 300); do grep -q "$2" "$1" 2>/dev/null && return; sleep 0.2; done; cat "$1"; exit 1; }

[ "$mode" = test ] && rm -rf "$STATE"
mkdir -p "$STATE"
dotnet build -nologo -v q src/Stavebni_Denik.csproj
dotnet build -nologo -v q -c Release stubs/SqlServer

dotnet stubs/SqlServer/bin/Release/net10.0/SqlServer.dll "$STATE/denik.db" src/App_Data/schema.sql $SQL_PORT > "$STATE/sql.log" 2>&1 &
pids+=($!)
/usr/bin/python3 stubs/smtp/smtp.py "$STATE/smtp" $SMTP_PORT stavebni-denik@localhost heslo-smtp > "$STATE/smtp.log" 2>&1 &
pids+=($!)
fastcgi-mono-server4 /applications=/:"$ROOT/src" /socket=tcp:127.0.0.1:$FCGI_PORT > "$STATE/fastcgi.log" 2>&1 &
pids+=($!)
cat > "$STATE/nginx.conf" <<CONF
daemon off;
pid $STATE/nginx.pid;
error_log $STATE/nginx-error.log;
events {}
http {
    access_log off;
    client_max_body_size 10m;
    server {
        listen 127.0.0.1:$HTTP_PORT;
        root $ROOT/src;
        # the code links to /logon.aspx and /signout.ashx; on Linux file names keep their case
        rewrite ^/logon\.aspx$ /Logon.aspx;
        rewrite ^/signout\.ashx$ /Signout.ashx;
        location / {
            fastcgi_pass 127.0.0.1:$FCGI_PORT;
            include /etc/nginx/fastcgi_params;
            fastcgi_param PATH_INFO "";
            fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
            fastcgi_index Default.aspx;
        }
    }
}
CONF
nginx -c "$STATE/nginx.conf" -e "$STATE/nginx-error.log" > "$STATE/nginx.log" 2>&1 &
pids+=($!)
wait_for "$STATE/sql.log" listening
wait_for "$STATE/smtp.log" listening
for i in $(seq 120); do curl -sf -o /dev/null "http://127.0.0.1:$HTTP_PORT/" && break; sleep 1; done
[ "$i" -lt 120 ] || { cat "$STATE/fastcgi.log"; exit 1; }

if [ "$mode" = test ]; then
    SITE_URL="http://127.0.0.1:$HTTP_PORT" MAILDIR="$STATE/smtp/maildir" dotnet test tests
else
    echo "Stavební Deník: http://127.0.0.1:$HTTP_PORT/ (e-mails in $STATE/smtp/maildir/new)"
    wait
fi
