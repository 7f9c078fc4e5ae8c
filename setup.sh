#!/usr/bin/env bash
# Installs what is missing (Mono, PostgreSQL), starts PostgreSQL and makes the role, database
# and tables that the default connection string (setting JALNOREL_DB) points at.
set -euo pipefail
cd "$(dirname "$0")"
if ! command -v mono >/dev/null || ! command -v pg_ctlcluster >/dev/null; then
  apt-get update -qq
  DEBIAN_FRONTEND=noninteractive apt-get install -y -qq mono-complete postgresql >/dev/null
fi
read -r version cluster port _ _ datadir _ < <(pg_lsclusters -h | head -n 1)
if ! pg_isready -q -h localhost -p "$port"; then
  # A server ended by the machine leaves its lock files behind, and their pid may be in use again.
  pkill -KILL -u postgres -x postgres || true
  rm -f "$datadir/postmaster.pid" "/var/run/postgresql/.s.PGSQL.$port.lock"
  pg_ctlcluster "$version" "$cluster" start
fi
as_postgres() { (cd / && runuser -u postgres -- psql -v ON_ERROR_STOP=1 -qAt -c "$1"); }
[ "$(as_postgres "SELECT 1 FROM pg_roles WHERE rolname = 'jalnorel'")" = 1 ] || as_postgres "CREATE ROLE jalnorel LOGIN PASSWORD 'jalnorel'"
[ "$(as_postgres "SELECT 1 FROM pg_database WHERE datname = 'jalnorel'")" = 1 ] || as_postgres "CREATE DATABASE jalnorel OWNER jalnorel"
for sql in src/Tables.sql "$@"; do
  PGPASSWORD=jalnorel PGOPTIONS="--client-min-messages=warning" psql -h localhost -U jalnorel -d jalnorel -v ON_ERROR_STOP=1 -q -f "$sql"
done
