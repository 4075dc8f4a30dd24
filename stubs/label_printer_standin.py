#!/usr/bin/env python3
"""Stand-in for the USB label printer: a named pipe that print_label.bat writes a label to
(LABEL_PRINTER names it); every label received is appended to a file the run can read.

    python3 stubs/label_printer_standin.py <printer pipe> <labels file>

prints the pipe's name, then one line per label.
"""
import os
import signal
import sys


def main():
    pipe, labels = sys.argv[1], sys.argv[2]
    signal.signal(signal.SIGTERM, lambda *_: sys.exit(0))
    signal.pthread_sigmask(signal.SIG_UNBLOCK, [signal.SIGTERM])
    if not os.path.exists(pipe):
        os.mkfifo(pipe)
    print(pipe, flush=True)
    try:
        while True:
            with open(pipe, "rb") as printer:
                label = printer.read()
            if label:
                with open(labels, "ab") as out:
                    out.write(label)
                print("label: " + label.decode(errors="replace").strip(), flush=True)
    finally:
        os.unlink(pipe)


if __name__ == "__main__":
    main()
