#!/usr/bin/env bash
# Starts ТаблоКонфигуратор here with its stand-ins: the board (board.py) on a pseudo-terminal and
# the update server (update/ on 127.0.0.1:8765, which the exe.config laid beside the exe points
# at), under mono with the modem-line library (modemlines.c) preloaded. Run it on an X display.
set -e
cd "$(dirname "$0")/.."
gcc -shared -fPIC -o stubs/modemlines.so stubs/modemlines.c -ldl
dotnet build src/ТаблоКонфигуратор
cp stubs/ТаблоКонфигуратор.exe.config src/ТаблоКонфигуратор/bin/Debug/net48/
python3 stubs/board.py /tmp/tablo &
python3 -m http.server 8765 --bind 127.0.0.1 --directory stubs/update &
trap 'kill $(jobs -p)' EXIT
echo "Табло-заглушка: введите порт /tmp/tablo"
LD_PRELOAD=$PWD/stubs/modemlines.so mono src/ТаблоКонфигуратор/bin/Debug/net48/ТаблоКонфигуратор.exe
