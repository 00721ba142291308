#!/bin/bash
# The FTP server that the web's Ftp settings (Web.config FtpHostIP, FtpUserID, FtpPassword)
# name: a stand-in on the test host, Debian's python3-pyftpdlib listening on 10.77.0.2:21 inside
# the namespace, user rendadex (password rendadex), files under $RDX_STATE/ftp.
# "scripts/ftp.sh stop" stops it. Log: $RDX_STATE/ftp.log.
set -e
STATE="${RDX_STATE:-/var/tmp/rdx}"
NS="ip netns exec ${RDX_NS:-rdx}"
[ -f "$STATE/ftp.pid" ] && kill "$(cat "$STATE/ftp.pid")" 2>/dev/null || true
rm -f "$STATE/ftp.pid"
if [ "${1:-}" = "stop" ]; then exit 0; fi
mkdir -p "$STATE/ftp/wardmedia/video"   # the web's TargetDir
$NS /usr/bin/python3 -m pyftpdlib -i 10.77.0.2 -p 21 -w -d "$STATE/ftp" -u rendadex -P rendadex > "$STATE/ftp.log" 2>&1 &
echo $! > "$STATE/ftp.pid"
for i in $(seq 1 20); do
    $NS bash -c "exec 3<>/dev/tcp/10.77.0.2/21" 2>/dev/null && break
    sleep 0.5
done
echo "FTP server: ftp://10.77.0.2/ (files in $STATE/ftp)"
