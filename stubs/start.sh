#!/usr/bin/env bash
# Starts the app on the phone's stand-in (stubs/Device) against the web server's stand-in
# (stubs/Server) on 127.0.0.1, and stops the server when the phone ends.
# Commands are read from standard input; see README.md.
set -e
cd "$(dirname "$0")/.."
PORT="${ZALVAZO_PORT:-8888}"
CA="${TMPDIR:-/tmp}/zalvazo-ca.pem"
dotnet build stubs/Device/Device.csproj -v q -nologo -clp:ErrorsOnly >&2
dotnet build stubs/Server/Server.csproj -v q -nologo -clp:ErrorsOnly >&2
dotnet stubs/Server/bin/Debug/net10.0/Server.dll "$PORT" "$CA" > "${TMPDIR:-/tmp}/zalvazo-server.log" 2>&1 &
SERVER=$!
trap 'kill $SERVER 2>/dev/null' EXIT
while [ ! -s "$CA" ] || ! grep -q "proxy on" "${TMPDIR:-/tmp}/zalvazo-server.log"; do sleep 0.2; done
HTTPS_PROXY="http://127.0.0.1:$PORT" HTTP_PROXY="http://127.0.0.1:$PORT" SSL_CERT_FILE="$CA" \
  dotnet stubs/Device/bin/Debug/net10.0/Device.dll
