#!/bin/bash
# Starts MariaDB on 127.0.0.1:13306 with its own data folder (.run/mysql) and, when the database
# DorneDex is missing, loads src/Project.Data/db/*.sql into it. RELOAD=1 drops and reloads it.
set -e
ROOT="$(cd "$(dirname "$0")/.." && pwd)"
RUN="$ROOT/.run"
mkdir -p "$RUN"
MYSQL="mariadb --protocol=TCP -h 127.0.0.1 -P 13306 -u root"
if ! $MYSQL -e "select 1" >/dev/null 2>&1; then
  if [ ! -d "$RUN/mysql/mysql" ]; then
    mariadb-install-db --no-defaults --datadir="$RUN/mysql" --user="$(id -un)" --auth-root-authentication-method=normal >"$RUN/mysql-install.log" 2>&1
  fi
  mariadbd --no-defaults --datadir="$RUN/mysql" --user="$(id -un)" --bind-address=127.0.0.1 --port=13306 \
    --socket="$RUN/mysql.sock" --pid-file="$RUN/mysql.pid" --log-error="$RUN/mysql.err" \
    --character-set-server=utf8mb4 --collation-server=utf8mb4_general_ci --log-bin-trust-function-creators=1 \
    --sql-mode=NO_ENGINE_SUBSTITUTION --lower-case-table-names=1 --max-connections=1000 >/dev/null 2>&1 &
  for i in $(seq 1 60); do $MYSQL -e "select 1" >/dev/null 2>&1 && break; sleep 1; done
fi
if [ "$RELOAD" = "1" ]; then $MYSQL -e "drop database if exists DorneDex"; fi
if ! $MYSQL -e "use DorneDex" >/dev/null 2>&1; then
  $MYSQL -e "create database DorneDex character set utf8mb4 collate utf8mb4_general_ci"
  for f in "$ROOT"/src/Project.Data/db/*.sql; do
    [ -e "$f" ] || continue
    $MYSQL DorneDex < "$f" || { echo "db: loading $(basename "$f") failed" >&2; exit 1; }
  done
fi
echo "MariaDB on 127.0.0.1:13306, database DorneDex"
