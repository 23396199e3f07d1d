#!/usr/bin/env bash
# Installs what the service, its stand-ins and its tests need and that the machine lacks.
set -e
paquetes=""
command -v mono >/dev/null || paquetes="$paquetes mono-complete"
command -v mariadbd >/dev/null || [ -x /usr/sbin/mariadbd ] || paquetes="$paquetes mariadb-server"
/usr/bin/python3 -c "import aiosmtpd" 2>/dev/null || paquetes="$paquetes python3-aiosmtpd"
command -v openssl >/dev/null || paquetes="$paquetes openssl"
if [ -n "$paquetes" ]; then
  apt-get update -qq
  DEBIAN_FRONTEND=noninteractive apt-get install -y -qq $paquetes >/dev/null
fi
