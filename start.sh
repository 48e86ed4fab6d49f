#!/usr/bin/env bash
# Starts the console (stubs/mmc) with the snap-ins that are built, the directory, and the
# stand-ins' state under $DALROTO_STATE (default ./state). Build first: dotnet build DalroTo.sln
set -euo pipefail
cd "$(dirname "$0")"
STATE=$(mkdir -p "${DALROTO_STATE:-state}" && cd "${DALROTO_STATE:-state}" && pwd)
export PATH="$PWD/stubs/tools:$PATH"
export DALROTO_SERVER_STATE="$STATE/servers" MONO_EVENTLOG_TYPE="local:$STATE/eventlog" MONO_REGISTRY_PATH="$STATE/registry"
stubs/directory/start.sh "$STATE/directory"
trap "$PWD/stubs/directory/stop.sh \"$STATE/directory\"" EXIT
stubs/WindowsServer/hosts.sh "$STATE/hosts"
export LD_PRELOAD=libnss_wrapper.so NSS_WRAPPER_HOSTS="$STATE/hosts"
# Run from the state folder: the product starts the tools by name (mmc.exe, eventvwr.exe), which
# must not find the console's own mmc.exe in the working folder.
BIN="$PWD/bin"
cd "$STATE"
mono "$BIN/mmc.exe" "$BIN/VelmeBex.dll" $(ls "$BIN/MiroLin.dll" "$BIN/TPConnectMMC.dll" 2>/dev/null || true)
