#!/usr/bin/env python3
"""Stand-in for the BMS boot loader: answers the establish request C8 40 with 21 40 and each code
or vector frame 3E no len-1 data with 21 no len-1 (all with CRC, CR LF), checks every CRC, and
writes the image received (the code frames' data in frame order, then the vector frame's) to a
file before acknowledging each frame.

    python3 stubs/boot_loader_standin.py --image received.bin [--link /dev/ttyUSB<n>]

prints the port's name, then one line per frame.
"""
import argparse

import serial_standin

VECTOR_FRAME = 200


def serve(port, image_file):
    frames = {}
    while True:
        head = port.read_exact(3, 3600)
        if not head:
            continue
        if head[0] == 0xC8 and head[1] == 0x40:
            frame = head + port.read_exact(3, 1)
            if serial_standin.crc_ok(frame):
                frames = {}
                port.write(serial_standin.with_crc(bytes([0x21, 0x40])))
                print("establish", flush=True)
        elif head[0] == 0x3E:
            frame = head + port.read_exact(head[2] + 1 + 4, 1)
            if len(frame) > 3 and serial_standin.crc_ok(frame):
                frames[head[1]] = frame[3:-4]
                code = [frames[n] for n in sorted(frames) if n != VECTOR_FRAME]
                with open(image_file, "wb") as image:
                    image.write(b"".join(code) + frames.get(VECTOR_FRAME, b""))
                port.write(serial_standin.with_crc(bytes([0x21, head[1], head[2]])))
                print("frame %d, %d bytes" % (head[1], head[2] + 1), flush=True)
            else:
                print("frame with a bad CRC", flush=True)


def main():
    parser = argparse.ArgumentParser()
    parser.add_argument("--image", required=True)
    parser.add_argument("--link")
    args = parser.parse_args()
    serial_standin.run(lambda port: serve(port, args.image), args.link)


if __name__ == "__main__":
    main()
