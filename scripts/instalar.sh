#!/usr/bin/env bash
# Installs what the service, its stand-ins and its tests need and that the machine lacks.
set -e
paquetes=""
command -v mono >/dev/null || paquetes="$paquetes mono-complete"
command -v mariadbd >/dev/null || [ -x /usr/sbin/mariadbd ] || paquetes="$paquetes mariadb-server"
if [ -n "$paquetes" ]; then
  apt-get update -qq
  DEBIAN_FRONTEND=noninteractive apt-get install -y -qq $paquetes >/dev/null
fi
