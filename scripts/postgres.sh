#!/usr/bin/env bash
# Makes PostgreSQL ready for the program and its tests: installs it if missing, starts it, and
# creates the role and the databases named in src/appsettings.json (portal) and by the tests (portal_test).
set -euo pipefail

if ! command -v pg_ctlcluster >/dev/null 2>&1; then
  apt-get update
  DEBIAN_FRONTEND=noninteractive apt-get install -y postgresql
fi

version=$(ls /usr/lib/postgresql | sort -n | tail -n 1)
if ! pg_lsclusters -h | grep -q "^$version main"; then
  pg_createcluster "$version" main
fi
if ! pg_lsclusters -h | grep -q "^$version main .* online"; then
  pg_ctlcluster "$version" main start
fi

as_postgres() { su postgres -c "$*"; }
until as_postgres "psql -qtAc 'SELECT 1'" >/dev/null 2>&1; do sleep 1; done

if [ "$(as_postgres "psql -qtAc \"SELECT 1 FROM pg_roles WHERE rolname = 'portal'\"")" != "1" ]; then
  as_postgres "psql -qc \"CREATE ROLE portal LOGIN CREATEDB PASSWORD 'portal'\""
fi
for db in portal portal_test; do
  if [ "$(as_postgres "psql -qtAc \"SELECT 1 FROM pg_database WHERE datname = '$db'\"")" != "1" ]; then
    as_postgres "createdb -O portal $db"
  fi
done
echo "PostgreSQL $version is ready on port 5432 (role portal, databases portal and portal_test)."
