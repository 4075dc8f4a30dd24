#!/bin/sh
:; cat partnumber.txt > "${LABEL_PRINTER:-/dev/usb/lp0}"; exit 0
copy /b partnumber.txt \\%COMPUTERNAME%\TLP2844
