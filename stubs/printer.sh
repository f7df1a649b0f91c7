#!/usr/bin/env bash
# Stand-in for a printer, a device these machines lack: starts CUPS when it is not running and makes a
# cups-pdf queue (Debian's cups and printer-driver-cups-pdf) the default printer, so that Mono's print
# preview ("Печать") has a printer to lay its pages out for. Nothing is sent to paper.
set -u
if ! lpstat -r 2>/dev/null | grep -q "scheduler is running"; then
  /usr/sbin/cupsd
  for _ in $(seq 1 40); do
    lpstat -r 2>/dev/null | grep -q "scheduler is running" && break
    sleep 0.25
  done
fi
if ! lpstat -p PDF >/dev/null 2>&1; then
  lpadmin -p PDF -E -v cups-pdf:/ -P /usr/share/ppd/cups-pdf/CUPS-PDF_opt.ppd
fi
lpadmin -d PDF
lpstat -d
