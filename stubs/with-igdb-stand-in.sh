#!/usr/bin/env bash
# Runs a command with the IGDB stand-in (stubs/IgdbStandIn, not part of AlbeRen) in place of
# IGDB's hosts: builds and starts the stand-in, waits until it listens, runs the command with
# HTTPS_PROXY and SSL_CERT_FILE pointing at it, stops it and returns the command's exit code.
#   stubs/with-igdb-stand-in.sh COMMAND [ARGS...]
# ALBEREN_STANDIN_PORT picks the port (default 18443).
set -euo pipefail
here="$(cd "$(dirname "$0")" && pwd)"
port="${ALBEREN_STANDIN_PORT:-18443}"
work="$(mktemp -d)"
trap 'rm -rf "$work"' EXIT

dotnet build "$here/IgdbStandIn/IgdbStandIn.csproj" -nologo -v q -o "$work/bin" >"$work/build.log" 2>&1 \
    || { cat "$work/build.log" >&2; exit 1; }
dotnet "$work/bin/IgdbStandIn.dll" --port "$port" --cert "$work/stand-in.pem" >"$work/stand-in.log" 2>&1 &
pid=$!
trap 'kill "$pid" 2>/dev/null || true; rm -rf "$work"' EXIT
for _ in $(seq 1 300); do
    [ -s "$work/stand-in.pem" ] && break
    kill -0 "$pid" 2>/dev/null || { cat "$work/stand-in.log" >&2; exit 1; }
    sleep 0.1
done
[ -s "$work/stand-in.pem" ] || { echo "The IGDB stand-in did not start." >&2; exit 1; }

# The stand-in's certificate is trusted beside the system's, so other HTTPS (NuGet) still works;
# NuGet's hosts go direct, as the stand-in refuses every host but IGDB's three.
cat "${SSL_CERT_FILE:-/etc/ssl/certs/ca-certificates.crt}" "$work/stand-in.pem" >"$work/trust.pem" 2>/dev/null \
    || cp "$work/stand-in.pem" "$work/trust.pem"
export HTTPS_PROXY="http://127.0.0.1:$port" SSL_CERT_FILE="$work/trust.pem" NO_PROXY="localhost,127.0.0.1,.nuget.org,api.nuget.org"
set +e
"$@"
rc=$?
set -e
exit "$rc"
