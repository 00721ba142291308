#!/bin/bash
# Starts the media server (015) inside the test host namespace (scripts/netns.sh) under Xvfb, in
# the background, and waits until its TCP port answers, with the video converter (stand-in,
# stubs/VideoConverter) on the web's task folder and the weather source (stand-in,
# stubs/WeatherSource, at the WeatherSourceURL of ServerConfiguration.xml). "stop" ends them. Needs root.
#   bash scripts/start-mediaserver.sh        start (builds 015 first if its exe is missing)
#   bash scripts/start-mediaserver.sh stop   stop
set -euo pipefail
cd "$(dirname "$0")/.."
BIN=RendaDex.Media.Server/bin/Debug
PIDFILE=$BIN/mediaserver.pid
CONVERTER=stubs/VideoConverter/bin/Debug
WEATHER=stubs/WeatherSource/bin/Debug

if [ "${1:-}" = stop ]; then
    if [ -f "$PIDFILE" ]; then
        kill -- -"$(cat "$PIDFILE")" 2>/dev/null || true
        rm -f "$PIDFILE"
        echo "Media server stopped"
    fi
    for pid in "$CONVERTER/converter.pid" "$WEATHER/weather.pid"; do
        [ -f "$pid" ] && kill -- -"$(cat "$pid")" 2>/dev/null || true
        rm -f "$pid"
    done
    exit 0
fi

bash scripts/netns.sh
[ -f "$BIN/RendaDex.Media.Server.exe" ] || dotnet build RendaDex.Media.Server/RendaDex.Media.Server.csproj
CFG=$BIN/App_Data/ServerConfiguration.xml
IP=$(sed -n 's:.*<IP>\(.*\)</IP>.*:\1:p' "$CFG")
PORT=$(sed -n 's:.*<ListenPort>\(.*\)</ListenPort>.*:\1:p' "$CFG")
mkdir -p "$BIN/logs"
# setsid gives the server, xvfb-run and Xvfb one process group, which "stop" ends.
ip netns exec "${RDX_NS:-rdx}" env MONO_IOMAP=all setsid xvfb-run -a -s "-screen 0 1024x768x24" \
    mono "$BIN/RendaDex.Media.Server.exe" >"$BIN/logs/console.log" 2>&1 &
echo $! >"$PIDFILE"
# The web writes its conversion tasks to Tasks beside its web root (MediaServerTool).
[ -f "$CONVERTER/VideoConverter.exe" ] || dotnet build stubs/VideoConverter/VideoConverter.csproj
ip netns exec "${RDX_NS:-rdx}" setsid mono "$CONVERTER/VideoConverter.exe" \
    "$PWD/RendaDex.Media.Web.BehindCode/Tasks" /usr/bin/ffmpeg \
    "http://127.0.0.1:$(sed -n 's:.*<WebPort>\(.*\)</WebPort>.*:\1:p' "$CFG")/Services/DBService.asmx" >"$BIN/logs/converter.log" 2>&1 &
echo $! >"$CONVERTER/converter.pid"
[ -f "$WEATHER/WeatherSource.exe" ] || dotnet build stubs/WeatherSource/WeatherSource.csproj
ip netns exec "${RDX_NS:-rdx}" setsid mono "$WEATHER/WeatherSource.exe" stubs/WeatherSource/weather.json \
    "$(sed -n 's:.*<WeatherSourceURL>\(.*\)</WeatherSourceURL>.*:\1:p' "$CFG")" >"$BIN/logs/weather.log" 2>&1 &
echo $! >"$WEATHER/weather.pid"
for _ in $(seq 60); do
    if ip netns exec "${RDX_NS:-rdx}" bash -c "exec 3<>/dev/tcp/$IP/$PORT" 2>/dev/null; then
        echo "Media server listening on $IP:$PORT (log: $BIN/logs/)"
        exit 0
    fi
    kill -0 "$(cat "$PIDFILE")" 2>/dev/null || break
    sleep 1
done
echo "Media server did not start; see $BIN/logs/console.log" >&2
exit 1
