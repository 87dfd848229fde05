#!/usr/bin/env python3
"""Stand-in for the touch panel on a serial line (the device is not part of the project).

It answers DownLoad's download sequence as DownLoad expects it:
  "upload N"  -> "OK\\r\\n", then the next N bytes are the package -> "OK\\r\\n" (written to --out)
  "upgrade"   -> "OK\\r\\n"
  "reboot"    -> no answer; the download session ends and the panel waits for the next one
Any other burst of bytes (an instruction frame such as "EE 87 ... FF FC FF FF") is logged in
hex, one line per frame, to --log and answered with an error line. A package larger than
--capacity is refused with an error line; --silent reads and logs but never answers.
A command or frame is the bytes that arrive before a 50 ms pause.
"""
import argparse
import os
import re
import select
import sys

def main():
    ap = argparse.ArgumentParser()
    ap.add_argument("device", help="the panel's end of the serial line")
    ap.add_argument("--out", default="received.pkg", help="file for the received package")
    ap.add_argument("--log", default="frames.log", help="hex log of the other frames")
    ap.add_argument("--capacity", type=int, default=0x6000000, help="largest package accepted")
    ap.add_argument("--silent", action="store_true", help="never answer")
    a = ap.parse_args()

    fd = os.open(a.device, os.O_RDWR | os.O_NOCTTY)
    log = open(a.log, "a", buffering=1)

    def answer(text):
        if not a.silent:
            os.write(fd, text.encode("ascii"))

    def note(text):
        print("panel: " + text, flush=True)

    expected = 0          # package bytes still to come
    package = bytearray()
    burst = bytearray()
    while True:
        ready, _, _ = select.select([fd], [], [], 0.05)
        if ready:
            data = os.read(fd, 65536)
            if not data:
                break
            if expected:
                take = data[:expected]
                package += take
                expected -= len(take)
                data = data[len(take):]
                if expected == 0:
                    with open(a.out, "wb") as f:
                        f.write(package)
                    note("received %d bytes into %s" % (len(package), a.out))
                    answer("OK\r\n")
            burst += data
            continue
        if not burst:
            continue
        frame, burst = bytes(burst), bytearray()
        text = frame.decode("ascii", "replace").strip()
        m = re.fullmatch(r"upload (\d+)", text)
        if m:
            size = int(m.group(1))
            if size > a.capacity:
                note("refused upload of %d bytes" % size)
                answer("ERROR package too large\r\n")
            else:
                note("upload of %d bytes" % size)
                expected, package = size, bytearray()
                answer("OK\r\n")
        elif text == "upgrade":
            note("upgrade")
            answer("OK\r\n")
        elif text == "reboot":
            note("reboot")
        else:
            line = " ".join("%02X" % b for b in frame)
            log.write(line + "\n")
            note("frame " + line)
            answer("ERROR unknown command\r\n")

if __name__ == "__main__":
    sys.exit(main())
