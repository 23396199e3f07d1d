#!/usr/bin/env bash
# Installs what is missing, builds and runs the tests.
set -e
cd "$(dirname "$0")/.."
bash scripts/instalar.sh
bash scripts/basedatos.sh
bash scripts/correo.sh
dotnet test TimbradoWS.slnx
