#!/usr/bin/env bash
# Builds the solution and runs the tests. The proxy settings and the CA file of the web
# server's stand-in (which the tests start in their own process) are set for the test run only,
# after the build: with SSL_CERT_FILE set, a NuGet restore can't check its own certificates.
set -e
cd "$(dirname "$0")/.."
dotnet build ZalvaZo.slnx -v q -nologo -clp:ErrorsOnly
PORT="${ZALVAZO_TEST_PORT:-8889}"
CA="$(mktemp -d)/zalvazo-ca.pem"
HTTPS_PROXY="http://127.0.0.1:$PORT" HTTP_PROXY="http://127.0.0.1:$PORT" SSL_CERT_FILE="$CA" \
  dotnet test tests/ZalvaZo.Tests/ZalvaZo.Tests.csproj --no-build "$@"
