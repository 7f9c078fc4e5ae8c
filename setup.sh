#!/usr/bin/env bash
# Installs what is missing (Mono, PostgreSQL), starts PostgreSQL and makes the role, database
# and tables that the default connection string (setting JALNOREL_DB) points at.
set -euo pipefail
cd "$(dirname "$0")"
if ! command -v mono >/dev/null || ! command -v pg_ctlcluster >/dev/null; then
  apt-get update -qq
  DEBIAN_FRONTEND=noninteractive apt-get install -y -qq mono-complete postgresql >/dev/null
fi
read -r version cluster _ < <(pg_lsclusters -h | head -n 1)
pg_ctlcluster "$version" "$cluster" status >/dev/null || pg_ctlcluster "$version" "$cluster" start
as_postgres() { (cd / && runuser -u postgres -- psql -v ON_ERROR_STOP=1 -qAt -c "$1"); }
[ "$(as_postgres "SELECT 1 FROM pg_roles WHERE rolname = 'jalnorel'")" = 1 ] || as_postgres "CREATE ROLE jalnorel LOGIN PASSWORD 'jalnorel'"
[ "$(as_postgres "SELECT 1 FROM pg_database WHERE datname = 'jalnorel'")" = 1 ] || as_postgres "CREATE DATABASE jalnorel OWNER jalnorel"
for sql in src/Tables.sql "$@"; do
  PGPASSWORD=jalnorel PGOPTIONS="--client-min-messages=warning" psql -h localhost -U jalnorel -d jalnorel -v ON_ERROR_STOP=1 -q -f "$sql"
done
