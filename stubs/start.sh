#!/usr/bin/env bash
# Starts ТаблоКонфигуратор here with its stand-ins: the board (board.py) on a pseudo-terminal,
# under mono with the modem-line library (modemlines.c) preloaded. Run it on an X display.
set -e
cd "$(dirname "$0")/.."
gcc -shared -fPIC -o stubs/modemlines.so stubs/modemlines.c -ldl
dotnet build src/_________________
python3 stubs/board.py /tmp/tablo &
trap 'kill $(jobs -p)' EXIT
echo "Табло-заглушка: введите порт /tmp/tablo"
LD_PRELOAD=$PWD/stubs/modemlines.so mono src/_________________/bin/Debug/net48/ТаблоКонфигуратор.exe
