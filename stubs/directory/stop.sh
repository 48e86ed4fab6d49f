#!/usr/bin/env bash
# Stand-in for the Active Directory domain controller: stops the slapd that start.sh started
# from <state-dir> (its pid file) and waits until it is gone.
P="$1/slapd.pid"
[ -f "$P" ] || exit 0
PID=$(cat "$P")
kill "$PID" 2>/dev/null
while kill -0 "$PID" 2>/dev/null; do sleep 0.1; done
rm -f "$P"
