#!/usr/bin/env python3
"""Stand-in for the motor governor itself, plugged in by USB and seen as a serial port.

Opens a pty, links COM<n> in the working folder to it, registers the port in ports.txt there (the
list that the SetupAPI stand-in reads) and answers the frames of the byte protocol as the two
Form1 read them, until it is stopped (SIGTERM or Ctrl-C); then it removes both. A finished
firmware transfer is written to received.bin in the working folder.

Frame: AA, command, sequence, length, payload[length], XOR of bytes 1 .. end-1.
usage: governor.py COM7 0x5750 [--fw 1.20] [--old]
"""
import argparse
import os
import pty
import sys
import signal
import tty

# Fields of the parameter payload (BD reply, BE request), in order, with the protocol's range:
# name, size in bytes (16-bit values low byte first), lowest, highest.
FIELDS = [("acc", 1, 0, 9), ("dec", 1, 0, 9), ("mode", 1, 0, 4), ("poles", 1, 2, 254),
          ("channel", 1, 0, 24), ("gear x100", 2, 100, 1000), ("max rpm", 2, 0, 65535),
          ("min rpm", 2, 0, 65535), ("p gain", 1, 0, 255), ("i gain", 1, 0, 255),
          ("telemetry", 1, 0, 3), ("propeller rpm", 1, 0, 1)]
START = [3, 7, 0, 14, 1, 100, 3000, 800, 7, 7, 0, 0]
UN_DO = 0xFF


def encode(values):
    out = bytearray()
    for (_, size, _, _), value in zip(FIELDS, values):
        out += value.to_bytes(size, "little")
    return bytes(out)


def decode(payload):
    values, at = [], 0
    for _, size, _, _ in FIELDS:
        if at + size > len(payload):
            break
        values.append(int.from_bytes(payload[at:at + size], "little"))
        at += size
    return values


def xor(data):
    check = 0
    for b in data:
        check ^= b
    return check


class Governor:
    def __init__(self, fw, old):
        self.fw_main, self.fw_sub = (int(part) for part in fw.split("."))
        self.fw_text = fw
        self.old = old
        self.boot = False
        self.params = encode(START)
        self.length = 0
        self.received = bytearray()

    def answer(self, command, payload):
        """The reply payload to one request, or None to leave it unanswered."""
        if command == 0xB3:
            return bytes([0 if self.boot else 1])
        if command == 0xC0:
            if self.old:
                return None
            uid = bytes(range(0x10, 0x1C))
            return bytes([self.fw_main, self.fw_sub, 1, 1, 1, 2, 1]) + uid
        if command == 0xB0:
            return ("XGOV_" + self.fw_text + "-A1").encode("ascii")
        if command == 0xBD:
            return self.params
        if command == 0xBE:
            values = decode(payload)
            wrong = any(not low <= value <= high for (_, _, low, high), value in zip(FIELDS, values))
            if wrong or len(values) < 4 or values[3] % 2:
                return (UN_DO, bytes([0xBE]))
            self.params = encode(values + decode(self.params)[len(values):])
            return bytes([0])
        if command in (0xC1, 0xB2):
            self.boot = True
            return bytes([0])
        if command == 0xB4:
            self.length = int.from_bytes(payload[:8], "little")
            self.received = bytearray()
            return bytes([0])
        if command == 0xB5:
            self.received += payload[1:241]
            return bytes([0])
        if command == 0xB6:
            if len(self.received) < self.length:
                return bytes([1])
            with open("received.bin", "wb") as out:
                out.write(self.received[:self.length])
            self.boot = False
            return bytes([0])
        return None


def main():
    parser = argparse.ArgumentParser(description=__doc__.splitlines()[0])
    parser.add_argument("com", help="port name, such as COM7")
    parser.add_argument("pid", help="USB product ID: 0x5750 for the 002 tool, 0x5740 for 001")
    parser.add_argument("--fw", default="1.20", help="firmware version main.sub")
    parser.add_argument("--old", action="store_true", help="old firmware: no device info (C0)")
    args = parser.parse_args()

    master, slave = pty.openpty()
    tty.setraw(slave)
    entry = "%s USB\\VID_0483&PID_%04X\n" % (args.com, int(args.pid, 16))
    if os.path.lexists(args.com):
        os.remove(args.com)
    os.symlink(os.ttyname(slave), args.com)
    with open("ports.txt", "a") as ports:
        ports.write(entry)
    signal.signal(signal.SIGTERM, lambda *_: sys.exit(0))

    governor = Governor(args.fw, args.old)
    buffer = bytearray()
    try:
        while True:
            buffer += os.read(master, 4096)
            while True:
                start = buffer.find(0xAA)
                if start < 0:
                    buffer.clear()
                    break
                del buffer[:start]
                if len(buffer) < 4 or len(buffer) < buffer[3] + 5:
                    break
                frame = bytes(buffer[:buffer[3] + 5])
                if xor(frame[1:-1]) != frame[-1]:
                    del buffer[:1]
                    continue
                del buffer[:len(frame)]
                reply = governor.answer(frame[1], frame[4:-1])
                if reply is None:
                    continue
                command, payload = reply if isinstance(reply, tuple) else (frame[1], reply)
                out = bytes([command, frame[2], len(payload)]) + payload
                os.write(master, b"\xAA" + out + bytes([xor(out)]))
    except KeyboardInterrupt:
        pass
    finally:
        os.remove(args.com)
        with open("ports.txt") as ports:
            lines = ports.readlines()
        if entry in lines:
            lines.remove(entry)
        with open("ports.txt", "w") as ports:
            ports.writelines(lines)


if __name__ == "__main__":
    main()
