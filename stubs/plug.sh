#!/usr/bin/env bash
# Plugs a stand-in device (stubs/AtmosDevice) into this machine, as a USB serial port would be:
# socat joins the device program to a pty linked as /dev/ttyACM<n>, and the port's Win32_SerialPort
# entry is written where the WMI stand-in (stubs/Standins/Management.cs) reads it. What the device
# receives is recorded in <registry>/ttyACM<n>.received.
#   plug.sh atmos N [device options]     Atmos, USB\VID_303A&PID_1001
#   plug.sh pipette N                    pipette, USB\VID_24BC&PID_2202
#   plug.sh unplug N
set -euo pipefail
root=$(cd "$(dirname "$0")/.." && pwd)
registry=${WIN32_SERIALPORT_DIR:-${TMPDIR:-/tmp}/win32-serialport}
kind=$1 n=$2
shift 2
port=/dev/ttyACM$n
entry=$registry/ttyACM$n

if pkill -f "^socat PTY,link=$port,"; then
    while [ -e "$port" ]; do sleep 0.1; done
fi
rm -f "$entry.port" "$entry.received" "$port"
[ "$kind" = unplug ] && exit 0

device=$(ls "$root"/stubs/AtmosDevice/bin/*/net48/AtmosDevice.exe | head -n 1)
case $kind in
    atmos) usb='USB\VID_303A&PID_1001' name='Atmos' args=("$@") ;;
    pipette) usb='USB\VID_24BC&PID_2202' name='Pipette' args=(--pipette "$@") ;;
    *) echo "plug.sh: atmos, pipette or unplug" >&2; exit 2 ;;
esac
mkdir -p "$registry"
touch "$entry.received"
setsid socat PTY,link="$port",raw,echo=0 \
    SYSTEM:"exec mono $(printf '%q ' "$device" "${args[@]}" --record "$entry.received")" </dev/null >/dev/null 2>&1 &
socat=$!
while [ ! -e "$port" ]; do
    kill -0 "$socat" 2>/dev/null || { echo "plug.sh: the device did not start" >&2; exit 1; }
    sleep 0.1
done
printf 'Caption=USB Serial Device (ttyACM%s)\nDeviceID=%s\nPNPDeviceID=%s\\%s%s\nDescription=%s\n' \
    "$n" "$port" "$usb" "$name" "$n" "$name stand-in" > "$entry.port"
