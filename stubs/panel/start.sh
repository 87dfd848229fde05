#!/usr/bin/env bash
# Starts the panel stand-in (not the project's code): a socat pty pair whose one end is linked
# as /dev/ttyUSB<n>, so SerialPort.GetPortNames lists it, and the panel program (panel.py) on the
# other end. It also builds modem_ioctl.so, which the program that opens the port needs in
# LD_PRELOAD. Stops the pair when the panel ends or the script is stopped.
#   start.sh <n> [panel.py options: --out FILE --log FILE --capacity N --silent]
set -eu
here="$(cd "$(dirname "$0")" && pwd)"
n="$1"; shift
mkdir -p "$here/bin"
[ "$here/bin/modem_ioctl.so" -nt "$here/modem_ioctl.c" ] ||
    gcc -shared -fPIC -o "$here/bin/modem_ioctl.so" "$here/modem_ioctl.c" -ldl
port="/dev/ttyUSB$n"
panel_end="/tmp/panel-ttyUSB$n"
socat pty,raw,echo=0,link="$port" pty,raw,echo=0,link="$panel_end" &
socat_pid=$!
panel_pid=
trap 'kill $socat_pid $panel_pid 2>/dev/null || true' EXIT INT TERM
for _ in $(seq 50); do [ -e "$port" ] && [ -e "$panel_end" ] && break; sleep 0.1; done
echo "panel stand-in on $port (LD_PRELOAD=$here/bin/modem_ioctl.so for the program that opens it)"
python3 "$here/panel.py" "$panel_end" "$@" &
panel_pid=$!
wait $panel_pid
