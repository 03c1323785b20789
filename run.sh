#!/usr/bin/env bash
# Builds and starts the Back end on this machine, or runs its tests.
#   bash run.sh start   MariaDB (started if it isn't running, db/ loaded), the build, the stand-ins of remote
#                       servers (stubs/), then the site: fastcgi-mono-server4 behind nginx on 127.0.0.1:$PORT (8080
#                       unless set)
#   bash run.sh test    start, then the tests (dotnet test under Mono)
#   bash run.sh stop    stops what start started
set -euo pipefail
cd "$(dirname "$0")"
ROOT=$PWD
RUN=$ROOT/.run
PORT=${PORT:-8080}
FCGI_PORT=${FCGI_PORT:-9123}
SITE=$ROOT/BrivoRio
export MONO_IOMAP=all DOTNET_CLI_TELEMETRY_OPTOUT=1 DOTNET_NOLOGO=1
mkdir -p "$RUN"

db() { mariadb --protocol=tcp -h127.0.0.1 -P3306 -uroot "$@"; }

start_db() {
  if ! mariadb-admin --protocol=tcp -h127.0.0.1 -P3306 -uroot ping >/dev/null 2>&1; then
    if [ ! -d "$RUN/mysql/mysql" ]; then
      mariadb-install-db --defaults-file="$ROOT/db/my.cnf" --datadir="$RUN/mysql" --user=root \
        --auth-root-authentication-method=normal >"$RUN/mysql-install.log" 2>&1
    fi
    (exec setsid mariadbd --defaults-file="$ROOT/db/my.cnf" --datadir="$RUN/mysql" --user=root --port=3306 \
      --socket="$RUN/mysql.sock" --pid-file="$RUN/mysql.pid") >"$RUN/mysql.log" 2>&1 </dev/null &
    for _ in $(seq 60); do
      mariadb-admin --protocol=tcp -h127.0.0.1 -P3306 -uroot ping >/dev/null 2>&1 && break; sleep 1
    done
  fi
  db <"$ROOT/db/000_database.sql"
  for f in "$ROOT"/db/[0-9]*.sql; do [ "$f" = "$ROOT/db/000_database.sql" ] || db backend <"$f"; done
  # A stand-in's own state (stubs/<Name>/*.sql), in the same database.
  for f in "$ROOT"/stubs/*/*.sql; do [ -e "$f" ] && db backend <"$f"; done
}

build() {
  dotnet build "$ROOT/BackEnd.sln" -nologo -v q -clp:ErrorsOnly
}

# A stand-in of a remote server: stubs/<Name>/<Name>.exe with its arguments, in the background.
stub() {
  (exec setsid mono "$ROOT/stubs/$1/bin/Debug/$1.exe" "${@:2}") >"$RUN/$1.log" 2>&1 </dev/null &
  echo $! >>"$RUN/stubs.pid"
}

# The stand-ins that the settings and the README's config rows point at (README, Stand-ins).
start_stubs() {
  stop_stubs
  stub WeChatApi http://127.0.0.1:8095/
  stub MaoKuPlatform http://127.0.0.1:8094/
  stub PrivoLix 127.0.0.1:8096
  stub CrmServer 127.0.0.1:8092
  stub WeChatPay http://127.0.0.1:8098/ YOUR_MCH_ID_0=YOUR_API_KEY_0
  stub TaxOrderPlatform http://127.0.0.1:8093/ POSKEY POSSECRET
}

stop_stubs() {
  [ -f "$RUN/stubs.pid" ] && while read -r pid; do kill -- -"$pid" 2>/dev/null || kill "$pid" 2>/dev/null || true; done <"$RUN/stubs.pid"
  rm -f "$RUN/stubs.pid"
}

start_site() {
  stop_site
  mkdir -p "$SITE/log"
  (cd "$SITE" && exec setsid fastcgi-mono-server4 /applications=/:"$SITE" /socket=tcp:127.0.0.1:$FCGI_PORT \
      /logfile="$RUN/fastcgi.log") >"$RUN/fastcgi.out" 2>&1 </dev/null &
  echo $! >"$RUN/fastcgi.pid"
  sed -e "s#@PORT@#$PORT#g; s#@FCGI_PORT@#$FCGI_PORT#g; s#@SITE@#$SITE#g; s#@RUN@#$RUN#g" \
      "$ROOT/db/nginx.conf.in" >"$RUN/nginx.conf"
  nginx -c "$RUN/nginx.conf"
  # The first request compiles Global.asax and runs Application_Start.
  for _ in $(seq 90); do
    code=$(curl -s -o /dev/null -w '%{http_code}' "http://127.0.0.1:$PORT/cyapi/" || true)
    case "$code" in 000|502|503|504) sleep 1 ;; *) echo "site: http://127.0.0.1:$PORT/ ($code)"; return 0 ;; esac
  done
  echo "site did not start; see $RUN/fastcgi.out" >&2; return 1
}

stop_site() {
  [ -f "$RUN/nginx.pid" ] && nginx -c "$RUN/nginx.conf" -s stop 2>/dev/null || true
  [ -f "$RUN/fastcgi.pid" ] && { kill -- -"$(cat "$RUN/fastcgi.pid")" || kill "$(cat "$RUN/fastcgi.pid")"; } 2>/dev/null || true
  rm -f "$RUN/fastcgi.pid"
}

stop_db() {
  [ -f "$RUN/mysql.pid" ] && kill "$(cat "$RUN/mysql.pid")" 2>/dev/null || true
}

case "${1:-start}" in
  start) start_db; build; start_stubs; start_site ;;
  test)  start_db; build; start_stubs; start_site; dotnet test "$ROOT/tests/BackEnd.Tests.csproj" -nologo ;;
  stop)  stop_site; stop_stubs; stop_db ;;
  *) echo "usage: bash run.sh start|test|stop" >&2; exit 2 ;;
esac
