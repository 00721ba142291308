#!/bin/bash
# Starts the web application on the test host (namespace rdx): MariaDB (scripts/db.sh), then
# fastcgi-mono-server4 on 127.0.0.1:9000 and nginx on port 6101 (10.77.0.2 and 127.0.0.1), all
# inside the namespace, with MONO_IOMAP=all. Build first (dotnet build RendaDexMedia.sln).
# The FTP server of the web's Ftp settings (scripts/ftp.sh) starts and stops with it.
# "scripts/start-web.sh stop" stops the web (not the database). Logs: $RDX_STATE (/var/tmp/rdx).
set -e
ROOT="$(cd "$(dirname "$0")/.." && pwd)"
STATE="${RDX_STATE:-/var/tmp/rdx}"
WEB="$ROOT/RendaDex.Media.Web.BehindCode/web"
NS="ip netns exec ${RDX_NS:-rdx}"
stop() {
    [ -f "$STATE/nginx.pid" ] && kill "$(cat "$STATE/nginx.pid")" 2>/dev/null || true
    # setsid made the FastCGI server the leader of its own process group: end the whole group.
    [ -f "$STATE/fastcgi.pid" ] && kill -- -"$(cat "$STATE/fastcgi.pid")" 2>/dev/null || true
    rm -f "$STATE/nginx.pid" "$STATE/fastcgi.pid"
    bash "$ROOT/scripts/ftp.sh" stop
    sleep 1
}
if [ "${1:-}" = "stop" ]; then stop; exit 0; fi
stop
bash "$ROOT/scripts/db.sh"
bash "$ROOT/scripts/ftp.sh"
mkdir -p "$STATE/nginx"
cat > "$STATE/nginx.conf" <<CONF
worker_processes 1;
pid $STATE/nginx.pid;
error_log $STATE/nginx-error.log;
events { worker_connections 256; }
http {
    access_log $STATE/nginx-access.log;
    client_max_body_size 100m;
    client_body_temp_path $STATE/nginx;
    fastcgi_temp_path $STATE/nginx;
    proxy_temp_path $STATE/nginx;
    uwsgi_temp_path $STATE/nginx;
    scgi_temp_path $STATE/nginx;
    server {
        listen 10.77.0.2:6101;
        listen 127.0.0.1:6101;
        root $WEB;
        location / {
            fastcgi_pass 127.0.0.1:9000;
            include /etc/nginx/fastcgi_params;
            fastcgi_param PATH_INFO "";
            fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
        }
    }
}
CONF
$NS env MONO_IOMAP=all setsid fastcgi-mono-server4 /applications=/:"$WEB" /socket=tcp:127.0.0.1:9000 \
    > "$STATE/web.log" 2>&1 &
echo $! > "$STATE/fastcgi.pid"
$NS nginx -c "$STATE/nginx.conf"
for i in $(seq 1 120); do
    code=$($NS curl -s -o /dev/null -w "%{http_code}" --max-time 60 "http://10.77.0.2:6101/sw.aspx?responderID=session" || true)
    [ "$code" = "200" ] && break
    sleep 1
done
if [ "$code" != "200" ]; then echo "The web application did not start; see $STATE/web.log" >&2; exit 1; fi
echo "Web application: http://10.77.0.2:6101/ (login: Login.aspx?responderID=login)"
