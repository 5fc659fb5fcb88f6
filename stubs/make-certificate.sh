#!/usr/bin/env bash
# Makes the localhost certificate of the Office 365 stand-in (Office365StandIn.cs), once, and has
# this machine (and Mono) trust it. Run as root.
set -euo pipefail
dir=/usr/local/share/office365-stand-in
if [ ! -f "$dir/localhost.pfx" ]; then
  mkdir -p "$dir"
  openssl req -x509 -newkey rsa:2048 -nodes -days 3650 -subj /CN=localhost \
    -addext "subjectAltName=DNS:localhost,DNS:127.0.0.1,IP:127.0.0.1" -keyout "$dir/localhost.key" -out "$dir/localhost.crt"
  openssl pkcs12 -export -in "$dir/localhost.crt" -inkey "$dir/localhost.key" -out "$dir/localhost.pfx" \
    -passout pass:stand-in -certpbe PBE-SHA1-3DES -keypbe PBE-SHA1-3DES -macalg sha1
fi
cp "$dir/localhost.crt" /usr/local/share/ca-certificates/office365-stand-in.crt
update-ca-certificates
cert-sync /etc/ssl/certs/ca-certificates.crt
