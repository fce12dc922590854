#!/usr/bin/env bash
# Builds everything and runs all tests. PostgreSQL with PostGIS is installed from Debian's packages when missing
# and started on localhost; the "Neo" database gets the schema in BraroroElvoviaTCOmniaValviRen/Neo.sql.
set -euo pipefail
cd "$(dirname "$0")"

if ! ls /usr/share/postgresql/*/extension/postgis.control >/dev/null 2>&1; then
  apt-get update
  DEBIAN_FRONTEND=noninteractive apt-get install -y postgresql postgresql-postgis
fi
[ -n "$(pg_lsclusters -h)" ] || pg_createcluster "$(ls /usr/lib/postgresql | sort -V | tail -n 1)" main
read -r version cluster port < <(pg_lsclusters -h | head -n 1 | awk '{print $1, $2, $3}')
# A socket lock file left behind by a server that is gone (e.g. a restored machine) stops the start.
pg_isready -q -p "$port" || rm -f "/var/run/postgresql/.s.PGSQL.$port.lock"
pg_ctlcluster "$version" "$cluster" start 2>/dev/null || pg_ctlcluster "$version" "$cluster" status >/dev/null
su postgres -c "psql -q -c \"ALTER USER postgres PASSWORD 'postgres'\""
su postgres -c "psql -tAc \"SELECT 1 FROM pg_database WHERE datname = 'Neo'\"" | grep -q 1 || su postgres -c "createdb Neo"
su postgres -c "psql -q -d Neo" < BraroroElvoviaTCOmniaValviRen/Neo.sql

dotnet test BraroroElvoviaTCOmnia.slnx
