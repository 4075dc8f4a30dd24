#!/usr/bin/env python3
"""Stand-in for an RT battery module on its serial link (Modbus frames with CRC, no terminator,
data little-endian). Reads: 1 serial (12 ASCII), 24 model (12 ASCII), 57 module voltage, 59 sum of
cells, 61 SOC, 64 the 4 cell voltages (mV), 41 the 4 cell temperatures and 49 the 2 PCBA
temperatures (signed bytes, C), 51 the current (coarse and precise Int32). Writes: 62 calibration
mode, 78/79 coarse/precise current offsets, 80..83 coarse/precise charge/discharge slopes, 84 cell
voltage slopes and offsets, 92/96 cell/PCBA temperature differences, 1 serial, 0 module id
(answered from the new id).

The cells follow the power supply's voltage when it is set (the calibration point) and the current
is the one the instruments drive (both from GPIB_STATE_FILE), seen through a gain and offset error
of the module's own; the slopes and offsets written correct them outside calibration mode (in it the
readings are raw).

    python3 stubs/rt_module_standin.py [--id 1] [--state file.json]

prints the port's name. --state gets the module's state after every change.
"""
import argparse
import struct

import serial_standin

CELL_GAIN, CELL_OFFSET = 1.02, -40            # raw cell reading = true mV * gain + offset
COARSE_ZERO, COARSE_GAIN = 500, 0.03          # raw coarse = zero + charge mA * gain
PRECISE_ZERO, PRECISE_GAIN = 2000, 0.8        # raw precise = zero + discharge mA * gain


class rt_module:
    def __init__(self, port, args):
        self.port = port
        self.state_file = args.state
        self.state = {
            "id": args.id, "serial": "RT0000000042", "model": "U1-12RT-0001", "soc": 76,
            "cells_nominal": [3305, 3310, 3300, 3295], "cell_temps": [24, 25, 26, 27], "pcba_temps": [31, 33],
            "calibrating": False, "cell_slope_offset": [], "cell_temp_difference": [0, 0, 0, 0],
            "pcba_temp_difference": [0, 0], "coarse_offset": 0, "precise_offset": 0,
            "coarse_charge_slope": 0, "precise_charge_slope": 0, "coarse_discharge_slope": 0, "precise_discharge_slope": 0,
        }
        self.save()

    def save(self):
        serial_standin.save_state(self.state_file, self.state)

    def cells(self):
        s = self.state
        point = serial_standin.gpib_state()["voltage"]
        true = [int(point * 1000)] * 4 if point > 0 else s["cells_nominal"]
        raw = [int(round(v * CELL_GAIN + CELL_OFFSET)) for v in true]
        if s["cell_slope_offset"] and not s["calibrating"]:
            raw = [r * slope // 100 + offset // 10 for r, (slope, offset) in zip(raw, s["cell_slope_offset"])]
        return raw

    def current(self):
        """Coarse (charge positive) and precise (discharge positive): raw counts, or mA once calibrated
        and out of calibration mode."""
        s = self.state
        charge_ma = serial_standin.gpib_state()["current"] * 1000
        coarse = int(round(COARSE_ZERO + charge_ma * COARSE_GAIN))
        precise = int(round(PRECISE_ZERO - charge_ma * PRECISE_GAIN))
        if s["coarse_discharge_slope"] and s["coarse_charge_slope"] and not s["calibrating"]:
            span = -coarse - s["coarse_offset"]
            coarse = -(span * (s["coarse_discharge_slope"] if span >= 0 else s["coarse_charge_slope"]) // 100)
        if s["precise_discharge_slope"] and s["precise_charge_slope"] and not s["calibrating"]:
            span = precise - s["precise_offset"]
            precise = span * (s["precise_discharge_slope"] if span >= 0 else s["precise_charge_slope"]) // 100
        return coarse, precise

    def read(self, register, count):
        s = self.state
        cells = self.cells()
        data = {
            1: s["serial"].encode(), 24: s["model"].encode(),
            57: struct.pack("<H", sum(cells) + 12), 59: struct.pack("<H", sum(cells)),
            61: bytes([0, s["soc"]]), 64: struct.pack("<4H", *cells),
            41: struct.pack("<4b", *[t + d for t, d in zip(s["cell_temps"], s["cell_temp_difference"])]),
            49: struct.pack("<2b", *[t + d for t, d in zip(s["pcba_temps"], s["pcba_temp_difference"])]),
            51: struct.pack("<2i", *self.current()),
        }.get(register)
        if data is None or 2 * count > len(data):
            return None
        return bytes([s["id"], 0x03, 2 * count]) + data[:2 * count]

    def write(self, register, data):
        s = self.state
        if register == 62:
            s["calibrating"] = data[1] == 0x80
        elif register == 1:
            s["serial"] = data.decode("ascii", "replace")
        elif register == 0:
            s["id"] = data[0]
        elif not s["calibrating"]:
            return False
        elif register in (78, 79):
            s["coarse_offset" if register == 78 else "precise_offset"] = struct.unpack("<h", data)[0]
        elif register in (80, 81, 82, 83):
            names = {80: "coarse_charge_slope", 81: "precise_charge_slope", 82: "coarse_discharge_slope", 83: "precise_discharge_slope"}
            s[names[register]] = struct.unpack("<h" if register in (80, 81) else "<H", data)[0]
        elif register == 84:
            s["cell_slope_offset"] = [list(struct.unpack("<2H", data[4 * i:4 * i + 4])) for i in range(4)]
        elif register == 92:
            s["cell_temp_difference"] = [d + c for d, c in zip(struct.unpack("<4b", data), s["cell_temp_difference"])]
        elif register == 96:
            s["pcba_temp_difference"] = [d + c for d, c in zip(struct.unpack("<2b", data), s["pcba_temp_difference"])]
        else:
            return False
        return True

    def serve(self):
        while True:
            head = self.port.read_exact(2, 3600)
            if not head:
                continue
            device, function = head
            if function == 0x03:
                frame = head + self.port.read_exact(6, 0.2)
            elif function == 0x10:
                rest = self.port.read_exact(5, 0.2)
                frame = head + rest + (self.port.read_exact(rest[4] + 2, 0.2) if rest else b"")
            else:
                continue
            if device != self.state["id"] or not serial_standin.crc_ok(frame, 0):
                continue
            register = struct.unpack(">H", frame[2:4])[0]
            if function == 0x03:
                reply = self.read(register, frame[5])
            else:
                reply = frame[:6] if self.write(register, frame[7:7 + frame[6]]) else None
                if reply is not None:
                    reply = bytes([self.state["id"]]) + reply[1:]
            if reply is not None:
                self.save()
                self.port.write(serial_standin.with_crc(reply, b""))


def main():
    parser = argparse.ArgumentParser()
    parser.add_argument("--id", type=int, default=1)
    parser.add_argument("--state")
    parser.add_argument("--link")
    args = parser.parse_args()
    serial_standin.run(lambda port: rt_module(port, args).serve(), args.link)


if __name__ == "__main__":
    main()
