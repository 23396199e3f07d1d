#!/usr/bin/env bash
# Installs what is missing, builds, starts the stand-ins (stubs/) and the service; it runs until
# stopped (Ctrl+C), and stops the stand-ins with it.
set -e
cd "$(dirname "$0")/.."
bash scripts/instalar.sh
bash scripts/basedatos.sh
bash scripts/correo.sh
dotnet build TimbradoWS.slnx -v quiet -nologo
trap 'kill $(jobs -p) 2>/dev/null' EXIT
(cd stubs/Sustitutos/bin/Debug/net48 && mono Sustitutos.exe) &
sleep 2
cd src/bin/Debug/net48
mono TimbradoWS.exe
