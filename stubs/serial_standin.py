"""Shared part of the serial device stand-ins (BMS, boot loader, XP and RT modules).

Opens a pseudo-terminal, links it as /dev/ttyUSB<n> so that SerialPort.GetPortNames lists it,
prints that name, and gives frame reads and writes with the Modbus CRC-16 of the devices.
"""
import json
import os
import select
import signal
import sys
import termios
import time
import tty


def crc16(data):
    """Modbus CRC-16: reflected polynomial 0xA001, start 0xFFFF, no final xor."""
    crc = 0xFFFF
    for byte in data:
        crc ^= byte
        for _ in range(8):
            crc = (crc >> 1) ^ 0xA001 if crc & 1 else crc >> 1
    return crc


def with_crc(data, terminator=b"\r\n"):
    """data, its CRC low byte first, then the terminator."""
    crc = crc16(data)
    return bytes(data) + bytes([crc & 0xFF, crc >> 8]) + terminator


def crc_ok(frame, terminator_length=2):
    """True when the two bytes before the terminator are the CRC of what precedes them."""
    end = len(frame) - terminator_length
    if end < 3:
        return False
    return crc16(frame[:end - 2]) == frame[end - 2] | (frame[end - 1] << 8)


class pseudo_port:
    """The device end of a pseudo-terminal, linked as /dev/ttyUSB<n>."""

    def __init__(self, link=None):
        self.master, self.slave = os.openpty()
        tty.setraw(self.slave)
        tty.setraw(self.master)
        os.set_blocking(self.master, False)
        self.link = link or self.free_link()
        os.symlink(os.ttyname(self.slave), self.link)
        self.pending = b""
        signal.signal(signal.SIGTERM, lambda *_: sys.exit(0))
        signal.pthread_sigmask(signal.SIG_UNBLOCK, [signal.SIGTERM])

    @staticmethod
    def free_link():
        n = 0
        while os.path.lexists("/dev/ttyUSB%d" % n):
            n += 1
        return "/dev/ttyUSB%d" % n

    def announce(self):
        print(self.link, flush=True)

    def close(self):
        if os.path.islink(self.link):
            os.unlink(self.link)

    def write(self, data):
        try:
            os.write(self.master, data)
        except (BlockingIOError, OSError):
            pass  # nobody reads the port: the frame is lost, as on a wire

    def read(self, timeout):
        """Whatever arrives within timeout seconds (at least one byte or nothing)."""
        if self.pending:
            data, self.pending = self.pending, b""
            return data
        ready, _, _ = select.select([self.master], [], [], timeout)
        if not ready:
            return b""
        try:
            return os.read(self.master, 4096)
        except (BlockingIOError, OSError):
            return b""

    def read_frame(self, timeout, terminator=b"\r\n", minimum=4):
        """One frame ending in terminator (at least minimum bytes), or b"" after timeout."""
        deadline = time.monotonic() + timeout
        frame = b""
        while True:
            end = frame.find(terminator, minimum - len(terminator)) if terminator else -1
            if end >= 0:
                self.pending = frame[end + len(terminator):] + self.pending
                return frame[:end + len(terminator)]
            left = deadline - time.monotonic()
            if left <= 0:
                self.pending = frame + self.pending
                return b""
            frame += self.read(left)

    def read_exact(self, count, timeout):
        """count bytes, or b"" after timeout."""
        deadline = time.monotonic() + timeout
        data = b""
        while len(data) < count:
            left = deadline - time.monotonic()
            if left <= 0:
                self.pending = data + self.pending
                return b""
            data += self.read(left)
        self.pending = data[count:] + self.pending
        return data[:count]


def save_state(file_name, state):
    """Writes state as JSON to file_name (when given), replacing it whole."""
    if file_name:
        with open(file_name + ".tmp", "w") as f:
            json.dump(state, f)
        os.replace(file_name + ".tmp", file_name)


def gpib_state():
    """What the GPIB stand-in drives (file GPIB_STATE_FILE): {"current": A, "voltage": V}."""
    state = {"current": 0.0, "voltage": 0.0}
    try:
        with open(os.environ.get("GPIB_STATE_FILE", "")) as f:
            for line in f:
                name, _, value = line.partition("=")
                state[name.strip()] = float(value)
    except (OSError, ValueError):
        pass
    return state


def run(device, link=None):
    """Opens the port, prints its name, serves device(port) until stopped, removes the link."""
    port = pseudo_port(link)
    try:
        port.announce()
        device(port)
    except KeyboardInterrupt:
        pass
    finally:
        port.close()
