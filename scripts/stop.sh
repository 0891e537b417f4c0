#!/bin/bash
# Stops what scripts/start.sh started; "app" stops only fastcgi-mono-server4 and nginx
ROOT="$(cd "$(dirname "$0")/.." && pwd)"
RUN="$ROOT/.run"
[ -f "$RUN/nginx.pid" ] && kill "$(cat "$RUN/nginx.pid")" 2>/dev/null
[ -f "$RUN/fastcgi.pid" ] && kill "$(cat "$RUN/fastcgi.pid")" 2>/dev/null
pkill -f "fastcgi-mono-server4.exe" 2>/dev/null
[ "$1" = "app" ] && exit 0
for p in sqlserver smtp mysql; do [ -f "$RUN/$p.pid" ] && kill "$(cat "$RUN/$p.pid")" 2>/dev/null; done
exit 0
