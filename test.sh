#!/bin/bash
# Builds every part, starts the database, the web application, the media server and a stand-in
# terminal on the test host (scripts/*.sh), runs the tests (under Mono) inside its namespace, stops the programs;
# ends with "N passed, N failed". Needs root.
set -uo pipefail
cd "$(dirname "$0")"
export MONO_IOMAP=all
dotnet build RendaDexMedia.sln || exit 1
out=$(mktemp)
rc=0
RDX_FRESH=1 bash scripts/start-web.sh || rc=1
# The media server's statistics task (App_Data/StatisticConfiguration.xml) every 20 s in the run.
STATCFG=RendaDex.Media.Server/bin/Debug/App_Data/StatisticConfiguration.xml
mkdir -p "$(dirname "$STATCFG")"
echo '<Configuration><StatisticUrl>responderId=statistics&amp;action=statisticdb</StatisticUrl><Interval>20</Interval><Enable>true</Enable></Configuration>' >"$STATCFG"
bash scripts/start-mediaserver.sh || rc=1
bash scripts/start-terminal.sh TERMINAL-01 || rc=1
if [ "$rc" -eq 0 ]; then
    ip netns exec "${RDX_NS:-rdx}" env MONO_IOMAP=all dotnet test RendaDexMedia.sln --no-build 2>&1 | tee "$out"
    rc=${PIPESTATUS[0]}
fi
bash scripts/start-terminal.sh TERMINAL-01 stop
bash scripts/start-mediaserver.sh stop
rm -f "$STATCFG"
bash scripts/start-web.sh stop
passed=$(grep -oE 'Passed: +[0-9]+' "$out" | grep -oE '[0-9]+' | awk '{s+=$1} END {print s+0}')
failed=$(grep -oE 'Failed: +[0-9]+' "$out" | grep -oE '[0-9]+' | awk '{s+=$1} END {print s+0}')
rm -f "$out"
echo "$passed passed, $failed failed"
if [ "$rc" -ne 0 ] || [ "$passed" -eq 0 ]; then exit 1; fi
