"""Stand-in for the mail server Correo sends through: SMTP on localhost with STARTTLS (the
certificate given) and AUTH (the user and password given), keeping every message it accepts as a
.eml file in the folder given. Run it with Debian's python3 and python3-aiosmtpd:

    /usr/bin/python3 servidor_correo.py PORT CERT KEY USER PASSWORD FOLDER
"""
import os
import ssl
import sys
import time
import uuid

from aiosmtpd.controller import Controller
from aiosmtpd.smtp import AuthResult

puerto, certificado, llave, usuario, clave, buzon = sys.argv[1:7]
os.makedirs(buzon, exist_ok=True)


class Buzon:
    async def handle_DATA(self, server, session, envelope):
        nombre = time.strftime("%Y%m%d%H%M%S") + "_" + uuid.uuid4().hex[:8] + ".eml"
        with open(os.path.join(buzon, nombre), "wb") as f:
            f.write(b"X-Para: " + ", ".join(envelope.rcpt_tos).encode() + b"\r\n" + envelope.original_content)
        return "250 OK"


def autentica(server, session, envelope, mechanism, auth_data):
    valido = auth_data.login.decode() == usuario and auth_data.password.decode() == clave
    return AuthResult(success=valido)


contexto = ssl.create_default_context(ssl.Purpose.CLIENT_AUTH)
contexto.set_ciphers("DEFAULT:@SECLEVEL=0")
contexto.load_cert_chain(certificado, llave)
Controller(Buzon(), hostname="127.0.0.1", port=int(puerto), tls_context=contexto, require_starttls=True,
           authenticator=autentica, auth_required=True, auth_require_tls=True).start()
print("Correo en 127.0.0.1:" + puerto, flush=True)
while True:
    time.sleep(3600)
