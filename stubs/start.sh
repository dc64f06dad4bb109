#!/bin/bash
# Starts the program here (root, Linux) with stand-ins: a veth pair GBE/ffxiv0 for the
# game's network card, and stubs/reader.py for the reader on localhost:1414.
cd "$(dirname "$0")/.."
if ! ip link show GBE >/dev/null 2>&1; then
    ip link add GBE type veth peer name ffxiv0
    ip link set GBE up
    ip link set ffxiv0 up
fi
python3 stubs/reader.py &
reader=$!
dotnet run --project src
kill $reader
