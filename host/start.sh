#!/usr/bin/env bash
# Builds the web application, then serves DalsaNo at http://127.0.0.1:8080/ with
# fastcgi-mono-server4 behind nginx. Stopping this script stops both servers.
set -e
top=$(cd "$(dirname "$0")/.." && pwd)
dotnet build "$top/DalsaNo"
export MONO_IOMAP=all
fastcgi-mono-server4 /applications=/:"$top/DalsaNo" /socket=tcp:127.0.0.1:9000 &
fastcgi=$!
nginx -p "$top/DalsaNo" -c "$top/host/nginx.conf" &
web=$!
trap 'kill $fastcgi $web 2>/dev/null' EXIT INT TERM
wait
