#!/usr/bin/env bash
# Starts PostgreSQL when it is not running and creates the role qpauth and the database named by
# the first argument (default qpauth) from src/schema.sql when they are missing.
set -euo pipefail
db=${1:-qpauth}
cd "$(dirname "$0")"
pg_isready -q -h localhost || { service postgresql start; for i in $(seq 30); do pg_isready -q -h localhost && break; sleep 1; done; }
psql_admin() { su postgres -c "psql -v ON_ERROR_STOP=1 -qtA $*"; }
[ "$(psql_admin "-c \"select 1 from pg_roles where rolname='qpauth'\"")" = 1 ] || psql_admin "-c \"create role qpauth login password 'qpauth'\""
[ "$(psql_admin "-c \"select 1 from pg_database where datname='$db'\"")" = 1 ] || psql_admin "-c \"create database $db owner qpauth\""
PGPASSWORD=qpauth psql -v ON_ERROR_STOP=1 -q -h localhost -U qpauth -d "$db" -f src/schema.sql
