#!/usr/bin/env bash
# Builds and starts the service with its stand-ins (start.sh), runs the tests in tests/ against
# it as a till calls it, then stops what it started.
set -uo pipefail
root="$(cd "$(dirname "$0")" && pwd)"
mkdir -p "$root/.run"
log="$root/.run/start.out"
bash "$root/start.sh" > "$log" 2>&1 &
pid=$!
for _ in $(seq 300); do
  grep -q "listening on" "$log" && break
  kill -0 "$pid" 2>/dev/null || break
  sleep 1
done
cat "$log"
url=$(sed -n 's/.*listening on \([^ ]*\).*/\1/p' "$log")
[ -n "$url" ] || { kill "$pid" 2>/dev/null; echo "the service did not start" >&2; exit 1; }

dotnet build "$root/tests/PointRecordProbe" -nologo -v q
SERVICE_URL="$url" dotnet test "$root/tests" -nologo 2>&1 | tee "$root/.run/test.out"
status=${PIPESTATUS[0]}
kill "$pid"
wait "$pid"
sed -n 's/.*Failed: *\([0-9]*\), Passed: *\([0-9]*\),.*/\2 passed, \1 failed/p' "$root/.run/test.out" | tail -1
exit "$status"
