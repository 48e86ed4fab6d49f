#!/usr/bin/env bash
# Builds and runs the tests under Xvfb; the seeded servers' names resolve through
# stubs/WindowsServer/hosts.sh.
set -euo pipefail
cd "$(dirname "$0")"
HOSTS=$(mktemp)
stubs/WindowsServer/hosts.sh "$HOSTS"
export LD_PRELOAD=libnss_wrapper.so NSS_WRAPPER_HOSTS="$HOSTS"
xvfb-run -a dotnet test DalroTo.sln "$@"
