#!/usr/bin/env python3
"""Stand-in for the BMS in the configuration protocol: the BMS is the Modbus master and polls the
PC as slave 241. It reads the PC's status word (register 0); on a write request (2) it reads
registers 1-4 (the configuration, set-point-1, set-point-2 and customer packets) and keeps them;
on a read request (1) it writes its own registers 1-4 to the PC; then it writes status 3 (done).

    python3 stubs/bms_standin.py [--link /dev/ttyUSB<n>] [--state file.json]

prints the port's name. --state keeps the registers in a file across runs; without it the BMS
starts with a configuration of its own.
"""
import argparse
import json
import os
import struct
import time

import serial_standin

PC_ID = 241
PACKET_REGISTERS = {1: 9, 2: 8, 3: 17, 4: 5}


def own_configuration():
    """A configuration that differs from the program's shipped one."""
    config = bytes([1, 2, 8, 4, 2, 2, 2, 0x20, 0, 0, 0, 0, 20, 5, 2, 1, 0, 0])
    set_point_1 = struct.pack(">BBHHBBHHHH", 58, 82, 2900, 3880, 62, 86, 2400, 3950, 3750, 3450)
    set_point_2 = (struct.pack(">HBBHHBBBBBBHH", 3600, 12, 70, 4050, 2100, 72, 91, 20, 15, 25, 35, 3780, 3720)
                   + struct.pack("<bbbbbbHHHBBBB", 4, -4, 0, -10, -6, -16, 110, 160, 180, 25, 18, 16, 1))
    customer = struct.pack("<HhhhH", 0, 0, 0, 0, 1)
    return {1: config, 2: set_point_1, 3: set_point_2, 4: customer}


class bms_master:
    def __init__(self, port, state_file):
        self.port = port
        self.state_file = state_file
        self.registers = own_configuration()
        if state_file and os.path.exists(state_file):
            with open(state_file) as f:
                self.registers = {int(k): bytes.fromhex(v) for k, v in json.load(f).items()}

    def save(self):
        if self.state_file:
            with open(self.state_file, "w") as f:
                json.dump({k: v.hex() for k, v in self.registers.items()}, f)

    def request(self, frame, reply_length):
        self.port.write(serial_standin.with_crc(frame))
        reply = self.port.read_exact(reply_length, 0.3)
        if reply and serial_standin.crc_ok(reply) and reply[0] == PC_ID:
            return reply
        return None

    def read_registers(self, register, count):
        reply = self.request(struct.pack(">BBHH", PC_ID, 0x03, register, count), 5 + 2 * count + 2)
        if reply and reply[1] == 0x03 and reply[2] == 2 * count:
            return reply[3:3 + 2 * count]
        return None

    def write_registers(self, register, data):
        frame = struct.pack(">BBHHB", PC_ID, 0x10, register, len(data) // 2, len(data)) + data
        reply = self.request(frame, 10)
        return reply is not None and reply[1] == 0x10

    def serve(self):
        while True:
            status = self.read_registers(0, 1)
            if status is None:
                time.sleep(0.2)
                continue
            status = struct.unpack(">H", status)[0]
            if status == 2:
                packets = {r: self.read_registers(r, n) for r, n in PACKET_REGISTERS.items()}
                if all(p is not None for p in packets.values()) and self.write_registers(0, struct.pack(">H", 3)):
                    self.registers = packets
                    self.save()
                    print("configuration written by the PC", flush=True)
            elif status == 1:
                if all(self.write_registers(r, self.registers[r]) for r in PACKET_REGISTERS) \
                        and self.write_registers(0, struct.pack(">H", 3)):
                    print("configuration read by the PC", flush=True)
            time.sleep(0.1)


def main():
    parser = argparse.ArgumentParser()
    parser.add_argument("--link")
    parser.add_argument("--state")
    args = parser.parse_args()
    serial_standin.run(lambda port: bms_master(port, args.state).serve(), args.link)


if __name__ == "__main__":
    main()
