#!/usr/bin/env bash
# Sample setup data of the device setup plug-in (006): copies this folder to $1, records the
# user's country (US) in the user's hive, and makes the anti-virus partner's key pair there
# (partner.pem; the public half goes where the partner keeps it in the registry). Prints the
# settings to export before starting the host.
set -euo pipefail
dir=$(mkdir -p "$1" && cd "$1" && pwd)
cp -r "$(dirname "$0")"/. "$dir"
geo="$dir/registry/Users/$(id -un | tr A-Z a-z)/control panel/international/geo"
key="$dir/registry/LocalMachine/software/mcafee/wps/subscriptionjob"
mkdir -p "$geo" "$key"
printf '<values>\n<value name="Name" type="string">US</value>\n</values>\n' > "$geo/values.xml"
openssl genpkey -algorithm RSA -pkeyopt rsa_keygen_bits:2048 -out "$dir/partner.pem" 2>/dev/null
printf '<values>\n<value name="pubkey" type="string">%s</value>\n</values>\n' \
    "$(openssl pkey -in "$dir/partner.pem" -pubout -outform DER | base64 -w0)" > "$key/values.xml"
echo "export MONO_REGISTRY_PATH=$dir/registry windir=$dir/Windows XDG_DATA_HOME=$dir GEOID=244"
