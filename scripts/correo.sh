#!/usr/bin/env bash
# Starts the mail server stand-in (stubs/correo) in the background on the port smtpPuerto names,
# with a certificate it makes once and that Mono is told to trust. Messages: stubs/correo/buzon.
set -e
cd "$(dirname "$0")/../stubs/correo"
mkdir -p datos
if [ ! -f datos/cert.pem ]; then
  openssl req -x509 -newkey rsa:2048 -nodes -days 3650 -subj "/O=TimbradoWS correo $(date +%s%N)/CN=localhost" -addext "subjectAltName=DNS:localhost,IP:127.0.0.1" \
    -keyout datos/llave.pem -out datos/cert.pem 2>/dev/null
fi
cert-sync --user datos/cert.pem >/dev/null
if ! (exec 3<>/dev/tcp/127.0.0.1/2525) 2>/dev/null; then
  nohup /usr/bin/python3 servidor_correo.py 2525 datos/cert.pem datos/llave.pem YOUR_SMTP_USER YOUR_SMTP_PASSWORD buzon > datos/correo.log 2>&1 &
  for i in $(seq 50); do (exec 3<>/dev/tcp/127.0.0.1/2525) 2>/dev/null && break; sleep 0.2; done
fi
