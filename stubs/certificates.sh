#!/usr/bin/env bash
# Stand-in for the Windows certificate store and the service's HTTPS binding, for Mono.
# Makes once, with openssl, a test CA whose name holds O=FNMT-RCM and two user certificates with
# their keys, imports them into Mono's user store "My" (the CA and its CRL into "Trust"), and gives each HTTPS
# port named (default: 8443, the service's, 8444 and 8445, the tests') a listener certificate for
# Mono's HttpListener. Running it again does no harm.
# A user's key with a number shorter than its full length is made again: Mono's store drops that key.
# Usage: bash stubs/certificates.sh [PORT ...]
set -eu
dir="${IXDALOR_CERT_DIR:-$HOME/.ixdalor-certs}"
password="${IXDALOR_CERT_PASSWORD:-ixdalor}"
ports=("$@")
[ ${#ports[@]} -gt 0 ] || ports=(8443 8444 8445)
mkdir -p "$dir"
cd "$dir"

if [ ! -f ca.pem ]; then
  openssl req -x509 -newkey rsa:2048 -nodes -days 3650 -keyout ca.key -out ca.pem \
    -subj "/C=ES/O=FNMT-RCM/OU=Pruebas/CN=AC FNMT Usuarios Pruebas" \
    -addext "basicConstraints=critical,CA:true" -addext "keyUsage=critical,keyCertSign,cRLSign" 2>/dev/null
fi
openssl x509 -in ca.pem -outform DER -out ca.cer
if [ ! -f ca.crl ]; then  # the CA's empty CRL: Mono's chain check takes a certificate of no known CRL as not valid
  touch index.txt
  printf '[ca]\ndefault_ca=d\n[d]\ndatabase=index.txt\ndefault_md=sha256\ndefault_crl_days=3650\ncrl_extensions=e\n[e]\nauthorityKeyIdentifier=keyid:always\n' > ca.cnf
  openssl ca -gencrl -config ca.cnf -keyfile ca.key -cert ca.pem 2>/dev/null | openssl crl -outform DER -out ca.crl
fi

short_key() {  # key file: true when its private exponent is shorter than the modulus, or a prime,
  # exponent or coefficient shorter than half of it
  openssl rsa -in "$1" -traditional -outform DER 2>/dev/null | openssl asn1parse -inform DER |
    awk -F: '/INTEGER/ { n++; len = length($NF) / 2; if (n == 2) full = len
      if ((n == 4 && len < full) || (n >= 5 && len < full / 2)) short = 1 } END { exit !short }'
}

make_user() {  # name serial common-name
  if [ -f "$1.pfx" ] && short_key "$1.key"; then rm "$1.pfx"; fi
  if [ ! -f "$1.pfx" ]; then
    for hash in $(certmgr -list -c My | awk -v s="SERIALNUMBER=$2, CN=$3" \
      '/Subject Name:/ { m = index($0, s) > 0 } /Unique Hash:/ && m { print $3 }'); do
      certmgr -del -c My "$hash" >/dev/null
    done
    rm -f "$1.key"
    until [ -f "$1.key" ] && ! short_key "$1.key"; do openssl genrsa -out "$1.key" 2048 2>/dev/null; done
    openssl req -new -key "$1.key" -out "$1.csr" -subj "/C=ES/serialNumber=$2/CN=$3"
    printf 'basicConstraints=CA:false\nkeyUsage=critical,digitalSignature,nonRepudiation,keyEncipherment\nextendedKeyUsage=clientAuth,emailProtection\n' > "$1.ext"
    openssl x509 -req -in "$1.csr" -CA ca.pem -CAkey ca.key -set_serial "0x$2" -days 3650 \
      -extfile "$1.ext" -out "$1.pem" 2>/dev/null
    openssl pkcs12 -export -in "$1.pem" -inkey "$1.key" -certfile ca.pem -name "$3" \
      -passout "pass:$password" -keypbe PBE-SHA1-3DES -certpbe PBE-SHA1-3DES -macalg sha1 -out "$1.pfx"
  fi
  openssl x509 -in "$1.pem" -outform DER -out "$1.cer"
  certmgr -add -c My "$1.cer" >/dev/null
  certmgr -importKey -c -p "$password" My "$1.pfx" >/dev/null
}

certmgr -add -c Trust ca.cer >/dev/null
certmgr -add -crl Trust ca.crl >/dev/null
make_user user1 1A2B3C4D01 "PRUEBA UNO USUARIO"
make_user user2 1A2B3C4D02 "PRUEBA DOS USUARIO"

if [ ! -f listener.cer ]; then
  makecert -r -n CN=localhost -sv listener.pvk listener.cer >/dev/null
fi
for port in "${ports[@]}"; do
  httpcfg -del -port "$port" >/dev/null 2>&1 || true
  httpcfg -add -port "$port" -pvk listener.pvk -cert listener.cer >/dev/null
done
echo "Test certificates in $dir (password $password); HTTPS ports: ${ports[*]}"
