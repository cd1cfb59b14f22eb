#!/bin/bash
# Stand-in setup: installs what the stand-in certificate authority (stubs/PkiServer) and the
# library's Mono runtime need, makes the stand-in CA, a server certificate for localhost and the RA
# client certificate "Enrollment RA" in stubs/pki/, puts the RA certificate with its key in Mono's
# LocalMachine\My and trusts the CA. Idempotent; run as root.
set -euo pipefail
cd "$(dirname "$0")"
if ! command -v certmgr >/dev/null || ! command -v openssl >/dev/null || [ ! -e /usr/share/doc/ca-certificates-mono ]; then
    apt-get update
    DEBIAN_FRONTEND=noninteractive apt-get install -y mono-complete ca-certificates-mono openssl
fi
mkdir -p pki
cd pki
# Each CA gets a subject name of its own: Mono's trust store keeps one CA a name.
if [ ! -f ra.pfx ]; then
    openssl req -x509 -newkey rsa:2048 -nodes -keyout ca.key -out ca.crt -days 3650 -subj "/CN=Enrollment Stand-in CA $(openssl rand -hex 4)"
    openssl req -newkey rsa:2048 -nodes -keyout server.key -out server.csr -subj "/CN=localhost"
    printf "subjectAltName=DNS:localhost,IP:127.0.0.1,IP:::1\nextendedKeyUsage=serverAuth\n" > server.ext
    openssl x509 -req -in server.csr -CA ca.crt -CAkey ca.key -CAcreateserial -days 3650 -extfile server.ext -out server.crt
    # Mono's TLS client drops an RA key any of whose private numbers is shorter than full size: draw until none is.
    until [ "$(openssl rsa -in ra.key -traditional -outform DER 2>/dev/null | openssl asn1parse -inform DER | awk -F: '/INTEGER/ { printf "%d ", length($NF) }')" = "2 512 6 512 256 256 256 256 256 " ]; do
        openssl genrsa -out ra.key 2048
    done
    openssl req -new -key ra.key -out ra.csr -subj "/CN=Enrollment RA"
    printf "extendedKeyUsage=clientAuth\n" > ra.ext
    openssl x509 -req -in ra.csr -CA ca.crt -CAkey ca.key -CAcreateserial -days 3650 -extfile ra.ext -out ra.crt
    openssl pkcs12 -export -in ra.crt -inkey ra.key -keypbe PBE-SHA1-3DES -certpbe PBE-SHA1-3DES -macalg sha1 -passout pass:enrollment -out ra.pfx
fi
cp ca.crt /usr/local/share/ca-certificates/enrollment-stand-in-ca.crt
update-ca-certificates
# An RA certificate left by an earlier setup would be found by the same subject name: drop it first.
for hash in $(certmgr -list -c -m My | grep -A3 "CN=Enrollment RA" | sed -n 's/.*Unique Hash: *//p'); do
    certmgr -del -c -m My "$hash"
done
certmgr -add -c -m -p enrollment My ra.pfx
