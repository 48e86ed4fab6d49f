#!/usr/bin/env bash
# Stand-in for the name service of the seeded print servers: writes the hosts file <file> (read
# through libnss_wrapper, NSS_WRAPPER_HOSTS) in which each seeded server's name resolves to this
# machine.
set -euo pipefail
cd "$(dirname "$0")/seed"
for f in *.xml; do n=${f%.xml}; [ "$n" = localhost ] || echo "127.0.0.1 $n"; done > "$1"
