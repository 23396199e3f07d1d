#!/usr/bin/env bash
# Installs what the service, its stand-ins and its tests need and that the machine lacks.
set -e
paquetes=""
command -v mono >/dev/null || paquetes="$paquetes mono-complete"
if [ -n "$paquetes" ]; then
  apt-get update -qq
  DEBIAN_FRONTEND=noninteractive apt-get install -y -qq $paquetes >/dev/null
fi
