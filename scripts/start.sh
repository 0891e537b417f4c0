#!/bin/bash
# Builds DorneDex and starts it with all it needs: MariaDB (scripts/db.sh), the SQL Server stand-in
# (stubs/SqlServer), an SMTP receiver (aiosmtpd, mails kept in .run/mail), fastcgi-mono-server4 and nginx.
set -e
ROOT="$(cd "$(dirname "$0")/.." && pwd)"
RUN="$ROOT/.run"
APP="$ROOT/src/DorneDex"
PORT="${DORNEDEX_PORT:-8080}"
FCGI="${DORNEDEX_FCGI_PORT:-9000}"
mkdir -p "$RUN" "$RUN/mail/tmp" "$RUN/mail/new" "$RUN/mail/cur"  # the Maildir aiosmtpd writes into
"$ROOT/scripts/stop.sh" app >/dev/null 2>&1 || true

if [ "$SKIP_BUILD" != "1" ]; then
  flock "$RUN/build.lock" dotnet build "$ROOT/DorneDex.slnx" -nologo -v q >"$RUN/build.log" 2>&1 || { grep -E "error|rror\(s\)" "$RUN/build.log" | sort -u | tail -30; exit 1; }
fi

"$ROOT/scripts/db.sh"

wait_port() { for i in $(seq 1 "${3:-60}"); do (echo >"/dev/tcp/127.0.0.1/$1") 2>/dev/null && return 0; sleep 1; done; echo "$2 did not start" >&2; return 1; }

if ! (echo >/dev/tcp/127.0.0.1/14330) 2>/dev/null; then
  nohup dotnet "$ROOT/stubs/SqlServer/bin/Debug/net10.0/SqlServer.dll" 14330 >"$RUN/sqlserver.log" 2>&1 &
  echo $! >"$RUN/sqlserver.pid"
  wait_port 14330 "SQL Server stand-in"
fi

if ! (echo >/dev/tcp/127.0.0.1/2525) 2>/dev/null; then
  # lines of any length, as the mail servers the mail jobs were written for take (their HTML bodies are one line)
  nohup /usr/bin/python3 -c 'import sys, aiosmtpd.smtp, aiosmtpd.main; aiosmtpd.smtp.SMTP.line_length_limit = 1 << 20; aiosmtpd.main.main(sys.argv[1:])' \
    -n -l 127.0.0.1:2525 -c aiosmtpd.handlers.Mailbox "$RUN/mail" >"$RUN/smtp.log" 2>&1 &
  echo $! >"$RUN/smtp.pid"
  wait_port 2525 "SMTP receiver"
fi

mkdir -p "$APP/DownloadFiles"
# the invitation mail goes to the local SMTP receiver (Web.config reads local.config over its appSettings)
echo '<appSettings><add key="SmtpHost" value="127.0.0.1"/><add key="SmtpPort" value="2525"/><add key="SmtpSsl" value="false"/></appSettings>' >"$APP/local.config"
nohup fastcgi-mono-server4 /applications=/:"$APP" /socket=tcp:127.0.0.1:"$FCGI" /logfile="$RUN/fastcgi.log" /loglevels=Standard >"$RUN/fastcgi.out" 2>&1 &
echo $! >"$RUN/fastcgi.pid"
wait_port "$FCGI" "fastcgi-mono-server4"

sed -e "s|@RUN@|$RUN|g" -e "s|@APP@|$APP|g" -e "s|@PORT@|$PORT|g" -e "s|@FCGI@|$FCGI|g" "$ROOT/scripts/nginx.conf" >"$RUN/nginx.conf"
nginx -c "$RUN/nginx.conf" -p "$RUN" 2>>"$RUN/nginx-error.log"
wait_port "$PORT" "nginx"

# the first request starts the application
curl -s -o /dev/null --max-time 300 "http://127.0.0.1:$PORT/api/account/authenticate?trackingId=" || true
echo "DorneDex: http://127.0.0.1:$PORT/api/  (login: admin / admin@123)"
