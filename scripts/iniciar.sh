#!/usr/bin/env bash
# Installs what is missing, builds and starts the service; it runs until stopped (Ctrl+C).
set -e
cd "$(dirname "$0")/.."
bash scripts/instalar.sh
dotnet build TimbradoWS.sln -v quiet -nologo
cd src/bin/Debug/net48
exec mono TimbradoWS.exe
