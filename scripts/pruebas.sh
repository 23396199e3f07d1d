#!/usr/bin/env bash
# Installs what is missing, builds and runs the tests.
set -e
cd "$(dirname "$0")/.."
bash scripts/instalar.sh
dotnet test TimbradoWS.slnx
