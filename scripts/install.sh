#!/bin/bash
# Installs the Debian packages DorneDex needs to build, run and test (the dotnet SDK is expected on the machine)
set -e
PKGS="mono-complete mono-fastcgi-server4 nginx-light mariadb-server libgdiplus libreoffice-writer-nogui python3-aiosmtpd curl"
MISSING=""
for p in $PKGS; do dpkg -s "$p" >/dev/null 2>&1 || MISSING="$MISSING $p"; done
if [ -n "$MISSING" ]; then
  SUDO=""; [ "$(id -u)" != "0" ] && SUDO="sudo"
  $SUDO apt-get update -q
  DEBIAN_FRONTEND=noninteractive $SUDO apt-get install -y -q --no-install-recommends $MISSING
fi
