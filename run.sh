#!/usr/bin/env bash
# Builds the site and serves it at http://127.0.0.1:8080/resultupihdfc.aspx:
# fastcgi-mono-server4 on 127.0.0.1:9000 behind nginx. Ctrl-C stops both.
# ./run.sh test: the same, then runs the tests and stops the site.
set -e
cd "$(dirname "$0")"
root=$PWD
dotnet build src -nologo -v q
mkdir -p .run
fastcgi-mono-server4 /applications=/:"$root/src" /socket=tcp:127.0.0.1:9000 > .run/fastcgi.log 2>&1 &
trap 'kill $! 2>/dev/null; nginx -p "$root/.run" -c "$root/nginx.conf" -s stop 2>/dev/null' EXIT
nginx -p "$root/.run" -c "$root/nginx.conf" -e "$root/.run/nginx-error.log"
echo "Serving http://127.0.0.1:8080/resultupihdfc.aspx (log: src/App_Data/PG.log)"
if [ "$1" = test ]; then
    for i in $(seq 60); do curl -sf -o /dev/null http://127.0.0.1:8080/resultupihdfc.aspx && break; sleep 1; done
    dotnet test tests -nologo
else
    wait
fi
