#!/usr/bin/env bash
# Starts ReadAtmos with the stand-in Atmos plugged in on /dev/ttyACM0 (stubs/plug.sh), holding the
# single-channel sample log, or with --multi an 8-channel Atmos holding the 8-channel sample log.
# Without a display it runs under Xvfb. The stand-in is unplugged when ReadAtmos closes.
set -euo pipefail
cd "$(dirname "$0")/.."
dotnet build ReadAtmos.sln -v q -nologo
gcc -shared -fPIC -o stubs/ptyfix.so stubs/ptyfix.c -ldl
if [ "${1:-}" = --multi ]; then
    device=(--channels 8 --serial E8-0007-UP --log "$PWD/stubs/samples/atmos-8chan.log")
else
    device=(--channels 1 --serial E1-0012-UP --log "$PWD/stubs/samples/atmos-1chan.log")
fi
bash stubs/plug.sh atmos 0 --version 2.3 --vref 1000.0 "${device[@]}"
trap 'bash stubs/plug.sh unplug 0' EXIT
display=()
[ -n "${DISPLAY:-}" ] || display=(xvfb-run -a)
LD_PRELOAD=$PWD/stubs/ptyfix.so "${display[@]}" mono ReadAtmos/bin/Debug/net48/ReadAtmos.exe
