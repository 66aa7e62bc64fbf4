#!/usr/bin/env bash
# Starts the stand-in for the cloud's IPP server: Debian's CUPS on 127.0.0.1:8631, with the queue
# SecureRelease (PDF to file:///dev/null) and the queue Unauthorized (a print job there needs credentials).
# Reuses a server this script already started. Run as root.
set -euo pipefail
here=$(cd "$(dirname "$0")" && pwd)
dir=${CUPS_STANDIN_DIR:-/tmp/secure-release-cups}
server=127.0.0.1:8631
if ! command -v cupsd >/dev/null || ! command -v lpadmin >/dev/null; then
  apt-get update -qq
  DEBIAN_FRONTEND=noninteractive apt-get install -y -qq cups-daemon cups-client >/dev/null
fi
running() { lpstat -h "$server" -r 2>/dev/null | grep -qx "scheduler is running"; }
if ! running; then
  mkdir -p "$dir"/{cache,run,spool/tmp,log,ppd}
  cp "$here/cupsd.conf" "$dir/cupsd.conf"
  sed "s|@DIR@|$dir|g" "$here/cups-files.conf.in" > "$dir/cups-files.conf"
  chown -R root:lp "$dir"; chmod -R g+rwX "$dir"; chmod 0755 "$dir"
  cupsd -c "$dir/cupsd.conf" -s "$dir/cups-files.conf"
  for _ in $(seq 50); do running && break; sleep 0.2; done
fi
lpadmin -h "$server" -p SecureRelease -E -v file:///dev/null -P "$here/SecureRelease.ppd" -D "Secure Release"
lpadmin -h "$server" -p Unauthorized -E -v file:///dev/null -P "$here/SecureRelease.ppd" -o printer-op-policy=authenticated
cupsenable -h "$server" SecureRelease
echo "CUPS is running on ipp://$server/"
