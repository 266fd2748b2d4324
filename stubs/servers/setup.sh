#!/bin/sh
# Setup for the server stand-in (standin.py), run as root before start.sh; idempotent.
# Maps the outside host names to 127.0.0.1 in /etc/hosts, makes once a local CA and a TLS certificate for
# api.sessionhub.example, serviciosadu.afip.gob.ar and mail3.empresa-correo.example (SMTP) in $PRIVENEX_STANDIN_DIR (default /var/lib/privenex-standin,
# outside git), and trusts the CA system-wide (update-ca-certificates; ca-certificates-mono syncs Mono's store).
set -e
D=${PRIVENEX_STANDIN_DIR:-/var/lib/privenex-standin}
[ -z "$(tail -c1 /etc/hosts)" ] || echo >> /etc/hosts
for h in kit-login.example padron-interno.example licencias.example api.sessionhub.example serviciosadu.afip.gob.ar mail3.empresa-correo.example; do
  grep -Eq "^127\.0\.0\.1[[:space:]]+$h([[:space:]]|\$)" /etc/hosts || echo "127.0.0.1 $h" >> /etc/hosts
done
mkdir -p "$D"
cd "$D"
if [ ! -s ca.crt ] || [ ! -s ca.key ]; then
  openssl req -x509 -newkey rsa:2048 -nodes -keyout ca.key -out ca.crt -days 3650 -subj "/CN=Privenex stand-in CA" \
    -addext "basicConstraints=critical,CA:TRUE" -addext "keyUsage=critical,keyCertSign,cRLSign" 2>/dev/null
  rm -f server.crt
fi
if [ ! -s server.crt ] || [ ! -s server.key ] || ! grep -q mail3.empresa-correo.example server.ext; then
  printf 'subjectAltName=DNS:serviciosadu.afip.gob.ar,DNS:api.sessionhub.example,DNS:mail3.empresa-correo.example\nbasicConstraints=CA:FALSE\nkeyUsage=critical,digitalSignature,keyEncipherment\nextendedKeyUsage=serverAuth\n' > server.ext
  openssl req -newkey rsa:2048 -nodes -keyout server.key -out server.csr -subj "/CN=serviciosadu.afip.gob.ar" 2>/dev/null
  openssl x509 -req -in server.csr -CA ca.crt -CAkey ca.key -CAcreateserial -out server.crt -days 825 -extfile server.ext 2>/dev/null
fi
T=/usr/local/share/ca-certificates/privenex-standin-ca.crt
if ! cmp -s ca.crt "$T"; then
  cp ca.crt "$T"
  update-ca-certificates >/dev/null
  # without the ca-certificates-mono hook, sync Mono's store directly
  [ -e /etc/ca-certificates/update.d/mono-keystore ] || ! command -v cert-sync >/dev/null || cert-sync /etc/ssl/certs/ca-certificates.crt >/dev/null
fi
echo "stand-in setup done: CA in $D/ca.crt"
