#!/usr/bin/env bash
# Installs what is missing, starts PostgreSQL, the Bot API stand-in and the site on http://127.0.0.1:8090/.
# "bash run.sh test" starts them on an empty database and then runs the tests.
set -euo pipefail
cd "$(dirname "$0")"
ROOT=$PWD RUN=/tmp/velmevia PG=/usr/lib/postgresql/15/bin
if ! { command -v fastcgi-mono-server4 && command -v nginx && command -v curl; } >/dev/null || [ ! -x $PG/initdb ]; then
    apt-get update -q && DEBIAN_FRONTEND=noninteractive apt-get install -y -q mono-complete mono-fastcgi-server4 nginx-light postgresql curl
fi
mkdir -p $RUN/pg && chown postgres $RUN/pg
running="TelegramBotApi.dll 8091|fastcgi-mono-server4.exe /applications=/:|nginx -c $RUN/nginx.conf"
pkill -f "$running" && while pgrep -f "$running" >/dev/null; do sleep 1; done || true
[ -f $RUN/pg/PG_VERSION ] || su postgres -c "$PG/initdb -A trust -U postgres -D $RUN/pg" >/dev/null
su postgres -c "$PG/pg_ctl status -D $RUN/pg" >/dev/null ||
    su postgres -c "$PG/pg_ctl start -w -D $RUN/pg -l $RUN/pg/server.log -o '-h 127.0.0.1 -p 5433 -k $RUN/pg'" >/dev/null
if [ "${1:-}" = test ]; then
    psql -q -h 127.0.0.1 -p 5433 -U postgres -c 'DROP DATABASE IF EXISTS velnetor' postgres
    rm -f $RUN/botapi.jsonl
fi
dotnet build -v q -nologo -clp:ErrorsOnly src
dotnet build -v q -nologo -clp:ErrorsOnly stubs/TelegramBotApi
nohup dotnet stubs/TelegramBotApi/bin/Debug/net10.0/TelegramBotApi.dll 8091 $RUN/botapi.jsonl >$RUN/botapi.log 2>&1 &
nohup fastcgi-mono-server4 /applications=/:$ROOT/src /socket=tcp:127.0.0.1:9000 >$RUN/fastcgi.log 2>&1 &
sed "s|@ROOT@|$ROOT|; s|@RUN@|$RUN|g" stubs/nginx.conf >$RUN/nginx.conf
nginx -c $RUN/nginx.conf
curl -sf --retry 60 --retry-delay 2 --retry-all-errors -o /dev/null http://127.0.0.1:8090/
echo "VelmeVia: http://127.0.0.1:8090/ (Telegram Bot API stand-in: http://127.0.0.1:8091/, its record: $RUN/botapi.jsonl)"
if [ "${1:-}" = test ]; then
    dotnet test tests
fi
