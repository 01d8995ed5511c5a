#!/usr/bin/env python3
"""Stand-in for the display board (Табло), which can't be had here: it plays the board on a
pseudo-terminal whose name it links to the path given on its command line, and answers the frames
that Табло.Tablo writes (start byte 36, command, data, CRC-8) as Tablo reads them. It keeps each
address's table in memory. After Reprogram it is silent.
    python3 stubs/board.py /tmp/tablo"""
import os
import sys
import tty

START, OK = 36, 0
GET_TABLE, REMOVE_TABLE, ADD_VALUE, GET_ADDRS, CLEAR_ALL, SET_RATE, REPROGRAM, GET_VERSION = range(0xB, 0x13)
DATA_SIZE = {GET_TABLE: 1, REMOVE_TABLE: 1, ADD_VALUE: 5, GET_ADDRS: 0, CLEAR_ALL: 0, SET_RATE: 1,
             REPROGRAM: 0, GET_VERSION: 0}


def crc(frame):
    value = 0
    for byte in frame:
        value ^= byte
        for _ in range(8):
            value = (value >> 1) ^ 0x8C if value & 1 else value >> 1
    return value


def answer(cmd, data, tables):
    if cmd == GET_VERSION:
        return b'1.0'
    if cmd == GET_ADDRS:
        return bytes(sorted(tables))
    if cmd == GET_TABLE:
        return b''.join(n.to_bytes(2, 'big') + v.to_bytes(2, 'big') for n, v in tables.get(data[0], []))
    if cmd == ADD_VALUE:
        tables.setdefault(data[0], []).append((int.from_bytes(data[1:3], 'big'), int.from_bytes(data[3:5], 'big')))
    elif cmd == REMOVE_TABLE:
        tables.pop(data[0], None)
    elif cmd == CLEAR_ALL:
        tables.clear()
    return bytes([OK])


def main(path):
    master, terminal = os.openpty()
    tty.setraw(terminal)
    if os.path.lexists(path):
        os.remove(path)
    os.symlink(os.ttyname(terminal), path)
    tables, buff, silent = {}, b'', False
    while True:
        buff += os.read(master, 256)
        while len(buff) > 1:
            if buff[0] != START or buff[1] not in DATA_SIZE:
                buff = buff[1:]
                continue
            size = DATA_SIZE[buff[1]] + 3
            if len(buff) < size:
                break
            frame, buff = buff[:size], buff[size:]
            if crc(frame) != 0 or silent:
                continue
            silent = frame[1] == REPROGRAM
            if not silent:
                reply = bytes([START, frame[1]]) + answer(frame[1], frame[2:-1], tables)
                os.write(master, reply + bytes([crc(reply)]))


if __name__ == '__main__':
    main(sys.argv[1])
