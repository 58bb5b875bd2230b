#!/bin/bash
# Makes this machine reach and trust the update server stand-in (stubs/Updates) as
# https://updates.example, without turning any certificate check off in the app:
#   1. makes cert/updates.example.pem + .key (self-signed, CN and subjectAltName updates.example,
#      10 years) when they are missing — one per machine, git-ignored;
#   2. puts the certificate in the system CA store (/usr/local/share/ca-certificates +
#      update-ca-certificates), which OpenSSL, and so .NET's HttpClient on Linux, curl and wget, trust;
#   3. maps updates.example to 127.0.0.1 in /etc/hosts when it is not mapped yet.
# Idempotent; run as root (README's steps and .ci/run do).
set -euo pipefail

here="$(cd "$(dirname "${BASH_SOURCE[0]}")" && pwd)"
dir="$here/cert"
pem="$dir/updates.example.pem"
key="$dir/updates.example.key"
store_copy=/usr/local/share/ca-certificates/updates-example.crt
host=updates.example

if [ "$(id -u)" -ne 0 ]; then
    echo "trust-cert.sh: run as root (it writes the system CA store and /etc/hosts)" >&2
    exit 1
fi

# 1. the certificate
mkdir -p "$dir"
if [ ! -s "$pem" ] || [ ! -s "$key" ]; then
    rm -f "$pem" "$key"
    openssl req -x509 -newkey rsa:2048 -sha256 -nodes -days 3650 \
        -keyout "$key" -out "$pem" \
        -subj "/CN=$host" \
        -addext "subjectAltName=DNS:$host" \
        -addext "basicConstraints=critical,CA:FALSE" \
        -addext "keyUsage=critical,digitalSignature,keyEncipherment" \
        -addext "extendedKeyUsage=serverAuth" 2>/dev/null
    chmod 600 "$key"
    chmod 644 "$pem"
    # the one who ran sudo may start the server on another port for debugging
    if [ -n "${SUDO_USER:-}" ]; then chown "$SUDO_USER" "$pem" "$key" || true; fi
    echo "trust-cert.sh: made $pem ($(openssl x509 -in "$pem" -noout -enddate))"
fi

# 2. the system CA store
if ! cmp -s "$pem" "$store_copy"; then
    mkdir -p "$(dirname "$store_copy")"
    cp "$pem" "$store_copy"
    chmod 644 "$store_copy"
    # (its rehash warns about the bundle file every time: shown only when it fails)
    out="$(update-ca-certificates 2>&1)" || { echo "$out" >&2; exit 1; }
    echo "trust-cert.sh: $store_copy installed in the system CA store"
fi

# 3. the host name (first matching line of /etc/hosts wins)
if awk -v h="$host" '!/^[[:space:]]*#/ { for (i = 2; i <= NF; i++) if ($i == h) { print $1; exit } }' /etc/hosts | grep -qx '127.0.0.1'; then
    :
elif grep -Eq "^[^#]*[[:space:]]$host([[:space:]]|\$)" /etc/hosts; then
    echo "trust-cert.sh: /etc/hosts maps $host to another address; make it 127.0.0.1" >&2
    exit 1
else
    # append (not sed -i): /etc/hosts may be a bind mount that cannot be replaced
    [ -z "$(tail -c1 /etc/hosts)" ] || echo >> /etc/hosts
    echo "127.0.0.1 $host" >> /etc/hosts
    echo "trust-cert.sh: added '127.0.0.1 $host' to /etc/hosts"
fi

# check: the installed certificate verifies against the system store for the host name
openssl verify -CApath /etc/ssl/certs -verify_hostname "$host" "$pem" >/dev/null \
    || { echo "trust-cert.sh: $pem does not verify against /etc/ssl/certs" >&2; exit 1; }
echo "trust-cert.sh: $host trusted (cert $pem)"
