#!/bin/bash
# Builds, starts, stops and tests the back end on this machine.
#   bash run.sh install   Debian packages a new machine needs (run as root)
#   bash run.sh start     build, then start the stand-ins, fastcgi-mono-server4 and nginx; prints the URL
#   bash run.sh stop      stop everything started by "start"
#   bash run.sh test      build, start, run the tests in tests/, stop
set -e
cd "$(dirname "$0")"
ROOT=$(pwd)
RUN=$ROOT/run
PORT=${PORT:-8080}
FCGI_PORT=${FCGI_PORT:-9000}
WEBROOT=$ROOT/001_WelleNexAPI
export MONO_IOMAP=all

install() {
  apt-get update
  DEBIAN_FRONTEND=noninteractive apt-get install -y mono-complete mono-fastcgi-server4 nginx-light libmono-microsoft-web-infrastructure1.0-cil curl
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

start() {
  stop
  mkdir -p "$RUN/tmp" "$RUN/log"
  sed -e "s|@RUN@|$RUN|g" -e "s|@PORT@|$PORT|g" -e "s|@FCGI_PORT@|$FCGI_PORT|g" -e "s|@WEBROOT@|$WEBROOT|g" \
    nginx.conf.in > "$RUN/nginx.conf"
  fastcgi-mono-server4 /applications=/:"$WEBROOT" /socket=tcp:127.0.0.1:$FCGI_PORT > "$RUN/log/fastcgi.log" 2>&1 &
  echo $! > "$RUN/fastcgi.pid"
  nginx -c "$RUN/nginx.conf" -p "$RUN" > "$RUN/log/nginx.out" 2>&1 &
  echo $! > "$RUN/nginx.pid"
  for i in $(seq 1 120); do
    code=$(curl -s -o /dev/null -w '%{http_code}' -m 60 "http://127.0.0.1:$PORT/" || true)
    if [ -n "$code" ] && [ "$code" != 000 ] && [ "$code" != 502 ]; then break; fi
    sleep 1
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
