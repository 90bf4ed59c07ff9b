#!/usr/bin/env bash
# Runs the calibration example with the stand-in Atmos (8 channels, serial E8-0005-UP, holding
# examples/CalibrationExample/calibration-8chan.log) on /dev/ttyACM0 and the stand-in pipette on
# /dev/ttyACM1, then unplugs both.
#   run.sh <E_SerialNumber.xlsx> [new]
set -euo pipefail
cd "$(dirname "$0")/.."
dotnet build ReadAtmos.sln -v q -nologo
gcc -shared -fPIC -o stubs/ptyfix.so stubs/ptyfix.c -ldl
received=${WIN32_SERIALPORT_DIR:-${TMPDIR:-/tmp}/win32-serialport}/ttyACM0.received
trap 'echo "The stand-in Atmos received:"; cat "$received"; bash stubs/plug.sh unplug 0; bash stubs/plug.sh unplug 1' EXIT
bash stubs/plug.sh atmos 0 --channels 8 --serial E8-0005-UP --version 2.3 --vref 1000.0 \
    --log "$PWD/examples/CalibrationExample/calibration-8chan.log"
bash stubs/plug.sh pipette 1
LD_PRELOAD=$PWD/stubs/ptyfix.so mono examples/CalibrationExample/bin/Debug/net48/CalibrationExample.exe "$@"
