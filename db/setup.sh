#!/usr/bin/env bash
# Starts this machine's PostgreSQL and, where the database user11 is missing or --fresh is given,
# creates the role and database user11 afresh from db/schema.sql.
set -euo pipefail
cd "$(dirname "$0")"
service postgresql start >/dev/null
as_postgres() { runuser -u postgres -- psql -X -q -v ON_ERROR_STOP=1 "$@"; }
if [ "${1:-}" = --fresh ] || [ -z "$(as_postgres -tAc "SELECT 1 FROM pg_database WHERE datname = 'user11'")" ]; then
    as_postgres <<'SQL'
SET client_min_messages = warning;
DROP DATABASE IF EXISTS user11 WITH (FORCE);
DROP ROLE IF EXISTS user11;
CREATE ROLE user11 LOGIN PASSWORD 'user11';
CREATE DATABASE user11 OWNER user11;
SQL
    PGPASSWORD=user11 psql -X -q -v ON_ERROR_STOP=1 -h localhost -U user11 -d user11 -f schema.sql
fi
