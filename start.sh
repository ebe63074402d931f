#!/usr/bin/env bash
# Starts the program on the macOS host stand-in, with the web services' stand-in beside it (see README):
# commands on standard input, the host's log on standard output, the services' log on standard error.
set -euo pipefail
cd "$(dirname "$0")"
dotnet build -v q -nologo JustTranslate.MacOS >&2
dotnet build -v q -nologo stubs/Services >&2
dir=$(mktemp -d)
dotnet stubs/Services/bin/Debug/net10.0/Stubs.Services.dll --ca "$dir/ca.pem" --subscribers "$dir/subscribers.txt" > "$dir/services.log" < /dev/null &
services=$!
trap 'kill $services ${tail:-} 2>/dev/null || true; rm -rf "$dir"' EXIT
until grep -q '^listening' "$dir/services.log"; do sleep 0.1; done
tail -n +2 -f "$dir/services.log" >&2 & tail=$!
proxy="http://$(sed -n 's/^listening \([^ ]*\) .*/\1/p' "$dir/services.log")"
HTTP_PROXY=$proxy HTTPS_PROXY=$proxy NO_PROXY= SSL_CERT_FILE="$dir/ca.pem" \
  dotnet JustTranslate.MacOS/bin/Debug/net10.0/JustTranslate.MacOS.dll
