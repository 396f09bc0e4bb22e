#!/usr/bin/env bash
# Builds, then starts on 127.0.0.1 the stand-ins in stubs/ (member platform and SQL Server, at the
# ports Web.config names), the service under fastcgi-mono-server4 and nginx in front of it.
# Ctrl-C (or SIGTERM) stops everything it started.
set -euo pipefail
PORT=8090                        # where tills call the service; FastCGI uses the next port
root="$(cd "$(dirname "$0")" && pwd)"
run="$root/.run"
mkdir -p "$run"

dotnet build "$root/src" -nologo -v q
dotnet build "$root/stubs" -nologo -v q

pids=()
stop() {
  trap - INT TERM EXIT
  [ -f "$run/nginx.pid" ] && nginx -c "$run/nginx.conf" -s stop 2>/dev/null || true
  kill "${pids[@]}" 2>/dev/null || true
  wait 2>/dev/null || true
}
trap stop INT TERM EXIT

dotnet "$root/stubs/bin/Stubs.dll" "$root/src/Web.config" > "$run/stubs.log" 2>&1 &
pids+=($!)
fastcgi-mono-server4 /applications=/:"$root/src" /socket=tcp:127.0.0.1:$((PORT + 1)) > "$run/fastcgi.log" 2>&1 &
pids+=($!)
cat > "$run/nginx.conf" <<CONF
worker_processes 1;
pid $run/nginx.pid;
error_log $run/nginx-error.log;
events { worker_connections 64; }
http {
  access_log off;
  client_body_temp_path $run;
  fastcgi_temp_path $run;
  server {
    listen 127.0.0.1:$PORT;
    root $root/src;
    location / {
      include /etc/nginx/fastcgi_params;
      fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
      fastcgi_pass 127.0.0.1:$((PORT + 1));
    }
  }
}
CONF
nginx -c "$run/nginx.conf"

# The first call compiles the host files, so wait for GetVersion to answer.
url="http://127.0.0.1:$PORT/MemberService.asmx"
for _ in $(seq 60); do
  curl -sf -X POST -H 'Content-Type: application/json' -d '{}' "$url/GetVersion" > /dev/null && break
  sleep 1
done
curl -sf -X POST -H 'Content-Type: application/json' -d '{}' "$url/GetVersion" > /dev/null || { echo "the service did not start; see $run/" >&2; exit 1; }
cat "$run/stubs.log"
echo "member service listening on $url (POST $url/<Method>)"
wait
