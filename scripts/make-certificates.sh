#!/usr/bin/env bash
# Creates the test certificates of the imaging host stand-in and of the plugin, and installs the plugin's into
# Mono's X509 store of the user that runs it (CurrentUser). Idempotent: an existing, unexpired set of full keys (see
# full_key) is kept and installed again; a missing or expiring set, or one with another key, is made anew and
# replaces the old one in the store.
#
#   scripts/make-certificates.sh [DIR]      DIR defaults to $SENSORPLUGIN_CERTS or ~/.sensorplugin-certs
#
# DIR gets (PEM .crt/.key, PKCS#12 .p12 with password "sensorplugin"):
#   root              CN=SidexisRoot, the pinned root CA        -> store CurrentUser\Root (Mono: Trust)
#   intermediate      CN=SidexisIntermediate, CA under the root; the host returns it as its intermediate
#   imaging-host      CN=localhost under the intermediate: the host stand-in's TLS certificate (.p12 with chain)
#   intraoral-sensors CN=IntraoralSensors under the root: the plugin's client certificate -> CurrentUser\My (+key)
#   identity          CN=S4SensorPlugin[Identity] under the root: the plugin's identity key (its DER) -> CurrentUser\My
#   ssl-host          CN=localhost under the root: the plugin's own api/sidexis-auth host -> CurrentUser\My (+key)
#   test-client       CN=SensorPluginTestClient under the intermediate, so it chains to the pinned SidexisRoot
#                     once the intermediate is known; .p12 (with the intermediate) and .pem (certificate and key)
#   test-client-untrusted  the same name under an unrelated CA (untrusted-ca), .p12 and .pem
set -euo pipefail

DIR="${1:-${SENSORPLUGIN_CERTS:-$HOME/.sensorplugin-certs}}"
PASSWORD=sensorplugin
NAMES="root intermediate imaging-host intraoral-sensors identity ssl-host untrusted-ca test-client test-client-untrusted"
mkdir -p "$DIR"
cd "$DIR"

# bytes KEY FIELD: the length in bytes of FIELD (modulus, privateExponent) of the RSA key KEY.
bytes() {
  openssl rsa -in "$1" -text -noout 2>/dev/null |
    awk -v name="$2:" '$0 == name {f=1; next} /^[^ ]/ {f=0} f {gsub(/[ :]/, ""); s = s $0} END {sub(/^00/, "", s); print length(s) / 2}'
}

# full_key KEY: the key's private exponent is as long as its modulus. Mono pads a shorter one with a zero byte when it
# hands its store's key to its x86_64 TLS provider (btls), which refuses that as DER: the certificate comes out
# without its key. Keys are made again until they are full, and a set with another key is not current.
full_key() {
  [ "$(bytes "$1" privateExponent)" = "$(bytes "$1" modulus)" ]
}

# issue NAME SUBJECT ISSUER [EXTENSIONS]: key and certificate NAME.key/NAME.crt, self-signed when ISSUER is NAME.
# Without EXTENSIONS the certificate has none (X.509 v1): Mono's HttpClientHandler offers a client certificate
# only when its application-policy filter passes it, which it does only for certificates without extensions.
issue() {
  local extensions=()
  until openssl req -new -newkey rsa:2048 -nodes -keyout "$1.key" -subj "$2" -out "$1.csr" 2>/dev/null && full_key "$1.key"; do :; done
  if [ -n "${4:-}" ]; then
    printf '%b\nsubjectKeyIdentifier=hash\n' "$4" > "$1.ext"
    [ "$3" = "$1" ] || printf 'authorityKeyIdentifier=keyid\n' >> "$1.ext"
    extensions=(-extfile "$1.ext")
  fi
  if [ "$3" = "$1" ]; then
    openssl x509 -req -sha256 -days 3650 -in "$1.csr" -signkey "$1.key" "${extensions[@]}" -out "$1.crt" 2>/dev/null
  else
    openssl x509 -req -sha256 -days 3650 -in "$1.csr" -CA "$3.crt" -CAkey "$3.key" -set_serial "0x$(openssl rand -hex 8)" \
      "${extensions[@]}" -out "$1.crt" 2>/dev/null
  fi
  rm -f "$1.csr" "$1.ext"
}

# p12 NAME [CHAIN...]: PKCS#12 that Mono 6.8 reads (3DES, SHA-1 MAC).
p12() {
  local name="$1"; shift
  cat "$name.crt" "${@/%/.crt}" > "$name.chain"
  openssl pkcs12 -export -in "$name.chain" -inkey "$name.key" -name "$name" -out "$name.p12" \
    -passout "pass:$PASSWORD" -certpbe PBE-SHA1-3DES -keypbe PBE-SHA1-3DES -macalg sha1
  rm -f "$name.chain"
}

fresh=1
[ -f test-client-untrusted.pem ] || fresh=0
for name in $NAMES; do
  [ -f "$name.crt" ] && openssl x509 -checkend 2592000 -noout -in "$name.crt" >/dev/null && full_key "$name.key" || fresh=0
done

if [ "$fresh" = 0 ]; then
  echo "Creating certificates in $DIR"
  rm -f ./*.crt ./*.key ./*.p12 ./*.pem
  CA='basicConstraints=critical,CA:TRUE\nkeyUsage=critical,keyCertSign,cRLSign'
  SERVER='basicConstraints=critical,CA:FALSE\nkeyUsage=critical,digitalSignature,keyEncipherment\nextendedKeyUsage=serverAuth\nsubjectAltName=DNS:localhost,IP:127.0.0.1'
  issue root "/CN=SidexisRoot" root "$CA"
  issue intermediate "/CN=SidexisIntermediate" root 'basicConstraints=critical,CA:TRUE,pathlen:0\nkeyUsage=critical,keyCertSign,cRLSign'
  issue imaging-host "/CN=localhost" intermediate "$SERVER"
  issue intraoral-sensors "/CN=IntraoralSensors" root
  issue identity "/CN=S4SensorPlugin[Identity]" root
  issue ssl-host "/CN=localhost" root "$SERVER"
  issue untrusted-ca "/CN=UntrustedTestCA" untrusted-ca "$CA"
  issue test-client "/CN=SensorPluginTestClient" intermediate
  issue test-client-untrusted "/CN=SensorPluginTestClient" untrusted-ca
  p12 imaging-host intermediate
  p12 intraoral-sensors
  p12 ssl-host
  p12 test-client intermediate
  p12 test-client-untrusted
  cat test-client.crt test-client.key > test-client.pem
  cat test-client-untrusted.crt test-client-untrusted.key > test-client-untrusted.pem

  # Drop what an earlier run installed under the same names.
  for store in My Trust; do
    certmgr -list -c "$store" | awk '/Subject Name:/{s=$0} /Unique Hash:/{print s "|" $3}' |
      grep -E 'CN=(SidexisRoot|IntraoralSensors|S4SensorPlugin\[Identity\]|localhost)\|' | cut -d'|' -f2 |
      while read -r hash; do certmgr -del -c "$store" "$hash" >/dev/null; done || true
  done
else
  echo "Certificates in $DIR are current"
fi

# Mono's StoreName.Root is the store "Trust"; a PKCS#12 brings its private key along.
certmgr -add -c Trust root.crt >/dev/null
certmgr -add -c -p "$PASSWORD" My intraoral-sensors.p12 >/dev/null
certmgr -add -c My identity.crt >/dev/null
certmgr -add -c -p "$PASSWORD" My ssl-host.p12 >/dev/null
echo "Installed SidexisRoot (Trust), IntraoralSensors, S4SensorPlugin[Identity], localhost (My) for user $(id -un)"
