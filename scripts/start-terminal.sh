#!/bin/bash
# Starts the stand-in terminal (stubs/Terminal) inside the test host namespace, in the background:
# it registers through the web's DBService.asmx, beats to the media server by UDP and answers its transits. "stop" ends it. Needs root.
#   bash scripts/start-terminal.sh [deviceId]        start (default id TERMINAL-01)
#   bash scripts/start-terminal.sh [deviceId] stop   stop
# Its log (one line per request it got) is $RDX_STATE/terminal-<deviceId>.log.
set -euo pipefail
cd "$(dirname "$0")/.."
ID=${1:-TERMINAL-01}
STATE=${RDX_STATE:-/var/tmp/rdx}
PIDFILE=$STATE/terminal-$ID.pid
EXE=stubs/Terminal/bin/Debug/Terminal.exe

if [ "${2:-}" = stop ]; then
    if [ -f "$PIDFILE" ]; then
        kill "$(cat "$PIDFILE")" 2>/dev/null || true
        rm -f "$PIDFILE"
        echo "Terminal $ID stopped"
    fi
    exit 0
fi

bash scripts/netns.sh
mkdir -p "$STATE"
[ -f "$EXE" ] || dotnet build stubs/Terminal/Terminal.csproj
CFG=RendaDex.Media.Server/App_Data/ServerConfiguration.xml
IP=$(sed -n 's:.*<IP>\(.*\)</IP>.*:\1:p' "$CFG")
PORT=$(sed -n 's:.*<ListenPort>\(.*\)</ListenPort>.*:\1:p' "$CFG")
WEB="http://127.0.0.1:$(sed -n 's:.*<WebPort>\(.*\)</WebPort>.*:\1:p' "$CFG")/Services/DBService.asmx"
WOL=$(sed -n 's:.*<WakeOnLanPort>\(.*\)</WakeOnLanPort>.*:\1:p' "$CFG")
ip netns exec "${RDX_NS:-rdx}" mono "$EXE" "$ID" "$IP:$PORT" "$WEB" $WOL >"$STATE/terminal-$ID.log" 2>&1 &
echo $! >"$PIDFILE"
for _ in $(seq 30); do grep -q "regist" "$STATE/terminal-$ID.log" && break; sleep 1; done
# The media server writes a beating player online every 20 s; wait until the web lists it online.
for _ in $(seq 45); do ip netns exec "${RDX_NS:-rdx}" curl -s "${WEB%DBService.asmx}MediaService.asmx/GetOnlinePlayers" | grep -q "$ID" && break; sleep 1; done
echo "Terminal $ID beats to $IP:$PORT (log: $STATE/terminal-$ID.log)"
