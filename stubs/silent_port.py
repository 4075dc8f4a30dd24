#!/usr/bin/env python3
"""A serial port with no device behind it: a pseudo-terminal linked as /dev/ttyUSB<n> that never
answers (a BMS or module that is switched off). Prints the port's name."""
import time

import serial_standin

serial_standin.run(lambda port: [time.sleep(0.5) or port.read(0) for _ in iter(int, 1)])
