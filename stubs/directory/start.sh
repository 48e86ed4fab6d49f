#!/usr/bin/env bash
# Stand-in for the Active Directory domain controller: builds a fresh OpenLDAP database from
# seed.ldif in <state-dir> and starts slapd in the background on the host and port of the
# setting DALROTO_LDAP (default LDAP://127.0.0.1:3389/DC=dalroto,DC=test); returns once it answers.
# Stop it with stop.sh <state-dir>.
set -euo pipefail
STUB=$(cd "$(dirname "$0")" && pwd)
D=$(mkdir -p "$1" && cd "$1" && pwd)
HP=${DALROTO_LDAP:-LDAP://127.0.0.1:3389/DC=dalroto,DC=test}; HP=${HP#*://}; HP=${HP%%/*}
"$STUB/stop.sh" "$D"
rm -rf "$D/db"; mkdir -p "$D/db"
sed "s|@STUB@|$STUB|g; s|@STATE@|$D|g" "$STUB/slapd.conf" > "$D/slapd.conf"
slapadd -q -f "$D/slapd.conf" -l "$STUB/seed.ldif"
slapd -f "$D/slapd.conf" -h "ldap://$HP/"
for i in $(seq 100); do
	ldapsearch -x -H "ldap://$HP/" -s base -b "" >/dev/null 2>&1 && exit 0
	sleep 0.05
done
echo "slapd did not answer on ldap://$HP/" >&2; exit 1
