#!/bin/bash
# Builds every part, starts the media server (scripts/start-mediaserver.sh), runs the tests (under
# Mono), stops the server; ends with "N passed, N failed".
set -uo pipefail
cd "$(dirname "$0")"
export MONO_IOMAP=all
out=$(mktemp)
dotnet build RendaDexMedia.sln 2>&1 | tee "$out"
rc=${PIPESTATUS[0]}
if [ "$rc" -eq 0 ]; then
    bash scripts/start-mediaserver.sh || rc=1
    dotnet test RendaDexMedia.sln --no-build 2>&1 | tee -a "$out"
    [ "${PIPESTATUS[0]}" -eq 0 ] || rc=1
    bash scripts/start-mediaserver.sh stop
fi
passed=$(grep -oE 'Passed: +[0-9]+' "$out" | grep -oE '[0-9]+' | awk '{s+=$1} END {print s+0}')
failed=$(grep -oE 'Failed: +[0-9]+' "$out" | grep -oE '[0-9]+' | awk '{s+=$1} END {print s+0}')
rm -f "$out"
echo "$passed passed, $failed failed"
if [ "$rc" -ne 0 ] || [ "$passed" -eq 0 ]; then exit 1; fi
