#!/bin/bash
# Builds, starts, stops and tests the back end on this machine.
#   bash run.sh install   Debian packages a new machine needs (run as root)
#   bash run.sh start     build, then start the stand-ins, mod-mono-server4 and Apache; prints the URL
#   bash run.sh stop      stop everything started by "start"
#   bash run.sh test      build, start, run the tests in tests/, stop
set -e
cd "$(dirname "$0")"
ROOT=$(pwd)
RUN=$ROOT/run
PORT=${PORT:-8080}
MONO_PORT=${MONO_PORT:-9000}
WEBROOT=$ROOT/WelleNex.API
export MONO_IOMAP=all

install() {
  apt-get update
  DEBIAN_FRONTEND=noninteractive apt-get install -y mono-complete mono-apache-server4 libapache2-mod-mono apache2 libmono-microsoft-web-infrastructure1.0-cil curl
}

build() {
  dotnet build WelleNex.slnx -nologo -v q
}

stop() {
  for f in "$RUN"/*.pid; do
    [ -f "$f" ] || continue
    kill "$(cat "$f")" 2>/dev/null || true
    rm -f "$f"
  done
}

wait_for() {  # wait_for <log file> <text>: until the stand-in says it listens
  for i in $(seq 1 120); do
    if grep -q "$2" "$1" 2>/dev/null; then return 0; fi
    sleep 0.5
  done
  cat "$1"; return 1
}

start() {
  stop
  mkdir -p "$RUN/tmp" "$RUN/log" "$WEBROOT/Upload/proImage"
  # SQL Server stand-in on 127.0.0.1:14330 (Web.config's connection strings), on a new store
  rm -rf "$RUN/sqldata"
  dotnet stubs/SqlServer/bin/Debug/net10.0/SqlServer.dll --port 14330 --data "$RUN/sqldata" --scripts "$ROOT/database" > "$RUN/log/sqlserver.log" 2>&1 &
  echo $! > "$RUN/sqlserver.pid"
  wait_for "$RUN/log/sqlserver.log" listening
  # service stand-in (WeChat, WeiDian, SxfPay, ERP, barcode) on 127.0.0.1:8091 (Web.config's service URLs)
  mono stubs/Services/bin/Debug/net48/Services.exe --port 8091 --data "$RUN/services" > "$RUN/log/services.log" 2>&1 &
  echo $! > "$RUN/services.pid"
  wait_for "$RUN/log/services.log" listening
  user="User www-data"; group="Group www-data"; [ "$(id -u)" = 0 ] || { user=""; group=""; }
  sed -e "s|@RUN@|$RUN|g" -e "s|@PORT@|$PORT|g" -e "s|@MONO_PORT@|$MONO_PORT|g" -e "s|@WEBROOT@|$WEBROOT|g" -e "s|@USER@|$user|g" -e "s|@GROUP@|$group|g" \
    apache.conf.in > "$RUN/apache.conf"
  mod-mono-server4 --address 127.0.0.1 --port $MONO_PORT --applications /:"$WEBROOT" --nonstop > "$RUN/log/mono.log" 2>&1 &
  echo $! > "$RUN/mono.pid"
  # Apache runs as a daemon in its own session (it signals its whole process group when it stops) and writes run/apache.pid
  apache2 -f "$RUN/apache.conf" > "$RUN/log/apache.out" 2>&1
  for i in $(seq 1 120); do
    code=$(curl -s -o /dev/null -w '%{http_code}' -m 60 "http://127.0.0.1:$PORT/" || true)
    case "$code" in ""|000|502|503) sleep 1 ;; *) break ;; esac
  done
  echo "WelleNex back end: http://127.0.0.1:$PORT/"
}

case "$1" in
  install) install ;;
  build) build ;;
  start) build; start ;;
  stop) stop ;;
  test)
    build
    start
    trap stop EXIT
    WELLENEX_URL="http://127.0.0.1:$PORT/" dotnet test tests/WelleNex.Tests.csproj -nologo
    ;;
  *) echo "usage: bash run.sh install|start|stop|test"; exit 2 ;;
esac
