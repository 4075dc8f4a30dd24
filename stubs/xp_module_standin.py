#!/usr/bin/env python3
"""Stand-in for an XP battery module on its serial link (Modbus frames with CRC and CR LF, data
big-endian). It sleeps until the wake-up broadcast, then answers reads, writes and coils at its
id: 233 model (12 ASCII, char 10 the type), 57 serial, 63 SOC, 71 module voltage, 66 sum of
cells, 72 cell voltages (mV), 81 cell temperatures (0.01 C), 64 current, 65 PCBA temperatures;
writes to 100 (actual cell voltages), 92 (reference PCBA then cell temperatures), 57 (serial) and
0 (module id, answered from the new id). The current is the one the GPIB stand-in drives
(GPIB_STATE_FILE) seen through a gain and offset error of the module's own, until the 0 A and
100 A calibration points correct it.

    python3 stubs/xp_module_standin.py [--id 1] [--model 1|4|7|V|6] [--state file.json]

prints the port's name. --corrupt-crc spoils the CRC of every answer. --state gets the module's state (what calibration and programming
wrote) after every change.
"""
import argparse
import struct

import serial_standin

ENTER_EXIT, LOG_TO_FLASH, ZERO_AMP, TEN_AMP, HUNDRED_AMP = 0x08, 0x80, 0x100, 0x200, 0x400
TEMPERATURE, RESET, CELL_VOLTAGE = 0x800, 0x1000, 0x2000
GAIN_ERROR, OFFSET_ERROR = 1.04, 0.6


class xp_module:
    def __init__(self, port, args):
        self.port = port
        self.state_file = args.state
        banks = 6 if args.model in "V6" else 4
        self.state = {
            "id": args.id, "model": "U-CHARGE-X" + args.model + " ", "serial": 4321, "soc": 87,
            "cells_raw": [3290 + 7 * i for i in range(banks)], "cell_offsets": [0] * banks,
            "cell_temps": [2450 + 30 * i for i in range(banks)], "pcba_temps": [3100, 3250][:2 if banks == 6 else 1],
            "temp_offsets": [], "cell_voltage_input": [], "temperature_input": [],
            "current_points": {}, "current_gain": 1.0, "current_offset": 0.0,
            "calibrating": False, "flash": None, "resets": 0,
        }
        self.awake = False
        self.corrupt_crc = args.corrupt_crc
        self.save()

    def save(self):
        serial_standin.save_state(self.state_file, self.state)

    def raw_current(self):
        """The current the module measures (A, charge positive), with its own error."""
        return serial_standin.gpib_state()["current"] * GAIN_ERROR + OFFSET_ERROR

    def current_register(self):
        """Register 64: charge positive, in 0.1 A, after the module's calibration."""
        corrected = (self.raw_current() - self.state["current_offset"]) * self.state["current_gain"]
        return int(round(corrected * 10)) & 0xFFFF

    def block(self, register):
        s = self.state
        cells = [c + o for c, o in zip(s["cells_raw"], s["cell_offsets"])]
        blocks = {
            233: list(struct.unpack(">6H", s["model"].encode())),
            57: [s["serial"]], 63: [s["soc"]], 71: [sum(cells) + 15], 66: [sum(cells)],
            72: cells, 81: [t & 0xFFFF for t in s["cell_temps"]], 65: [t & 0xFFFF for t in s["pcba_temps"]],
            64: [self.current_register()],
        }
        return blocks.get(register)

    def read(self, register, count):
        values = self.block(register)
        if values is None or count > len(values):
            return None
        return struct.pack(">BBB", self.state["id"], 0x03, 2 * count) + struct.pack(">%dH" % count, *values[:count])

    def write(self, register, data):
        s = self.state
        values = list(struct.unpack(">%dh" % (len(data) // 2), data))
        if register == 100:
            s["cell_voltage_input"] = values
        elif register == 92:
            s["temperature_input"] = values
        elif register == 57:
            s["serial"] = values[0] & 0xFFFF
        elif register == 0:
            s["id"] = values[0] & 0xFF
        else:
            return False
        return True

    def coil(self, set_bit, status):
        s = self.state
        if status == ENTER_EXIT:
            s["calibrating"] = bool(set_bit)
        elif status == RESET:
            s["resets"] += 1
            s["calibrating"] = False
        elif not s["calibrating"]:
            return
        elif status == CELL_VOLTAGE and s["cell_voltage_input"]:
            s["cell_offsets"] = [a - r for a, r in zip(s["cell_voltage_input"], s["cells_raw"])]
        elif status == TEMPERATURE and s["temperature_input"]:
            pcba = len(s["pcba_temps"])
            s["temp_offsets"] = [a - r for a, r in zip(s["temperature_input"], s["pcba_temps"] + s["cell_temps"])]
            s["pcba_temps"] = s["temperature_input"][:pcba]
            s["cell_temps"] = s["temperature_input"][pcba:]
        elif status in (ZERO_AMP, TEN_AMP, HUNDRED_AMP):
            s["current_points"][str(status)] = self.raw_current()
            points = s["current_points"]
            if str(ZERO_AMP) in points and str(HUNDRED_AMP) in points:
                s["current_offset"] = points[str(ZERO_AMP)]
                s["current_gain"] = -100.0 / (points[str(HUNDRED_AMP)] - points[str(ZERO_AMP)])
        elif status == LOG_TO_FLASH:
            s["flash"] = {k: s[k] for k in ("cell_offsets", "temp_offsets", "current_gain", "current_offset")}

    def serve(self):
        while True:
            head = self.port.read_exact(2, 3600)
            if not head:
                continue
            device, function = head
            if device == 0 and function == 0:
                frame = head + self.port.read_exact(6, 0.2)
                self.awake = self.awake or serial_standin.crc_ok(frame)
                continue
            if function == 0x03:
                frame = head + self.port.read_exact(8, 0.2)
            elif function == 0x05:
                frame = head + self.port.read_exact(7, 0.2)
            elif function == 0x10:
                rest = self.port.read_exact(5, 0.2)
                frame = head + rest + (self.port.read_exact(rest[4] + 4, 0.2) if rest else b"")
            else:
                continue
            if not self.awake or device != self.state["id"] or not serial_standin.crc_ok(frame):
                continue
            register = struct.unpack(">H", frame[2:4])[0]
            if function == 0x03:
                reply = self.read(register, frame[5])
            elif function == 0x05:
                self.coil(frame[2], struct.unpack(">H", frame[3:5])[0])
                reply = frame[:5]
            else:
                reply = frame[:6] if self.write(register, frame[7:7 + frame[6]]) else None
                if reply is not None:
                    reply = bytes([self.state["id"]]) + reply[1:]
            if reply is not None:
                answer = serial_standin.with_crc(reply)
                if self.corrupt_crc:
                    answer = answer[:-4] + bytes([answer[-4] ^ 0xFF]) + answer[-3:]
                self.save()
                self.port.write(answer)


def main():
    parser = argparse.ArgumentParser()
    parser.add_argument("--id", type=int, default=1)
    parser.add_argument("--model", default="1", choices=list("147V6"))
    parser.add_argument("--state")
    parser.add_argument("--link")
    parser.add_argument("--corrupt-crc", action="store_true", help="answer with a wrong CRC (a noisy line)")
    args = parser.parse_args()
    serial_standin.run(lambda port: xp_module(port, args).serve(), args.link)


if __name__ == "__main__":
    main()
