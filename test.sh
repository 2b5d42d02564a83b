#!/usr/bin/env bash
# The test command: installs and starts what the tests need (unixODBC, psqlodbc, PostgreSQL and
# the SQL Server stand-in), builds, runs the tests, and exits non-zero on any failure.
set -euo pipefail
cd "$(dirname "$0")"

if ! dpkg -s unixodbc odbc-postgresql postgresql >/dev/null 2>&1; then
  apt-get update
  DEBIAN_FRONTEND=noninteractive apt-get install -y unixodbc odbc-postgresql postgresql
fi

read -r pg_version pg_cluster <<<"$(pg_lsclusters -h | awk 'NR==1 {print $1, $2}')"
pg_ctlcluster "$pg_version" "$pg_cluster" start 2>/dev/null || true
for _ in $(seq 30); do pg_isready -q -h 127.0.0.1 && break; sleep 1; done

psql_admin() { runuser -u postgres -- psql -v ON_ERROR_STOP=1 -qtA "$@"; }
if [ -z "$(psql_admin -c "SELECT 1 FROM pg_roles WHERE rolname = 'dbidiom'")" ]; then
  psql_admin -c "CREATE ROLE dbidiom LOGIN PASSWORD 'dbidiom'"
fi
if [ -z "$(psql_admin -c "SELECT 1 FROM pg_database WHERE datname = 'dbidiom'")" ]; then
  psql_admin -c "CREATE DATABASE dbidiom OWNER dbidiom"
fi

dotnet build tests/DbIdiom.Tests
dotnet build stubs/SqlServer

# The SQL Server stand-in, for the tests' SqlClient connection string.
sqlserver_port=${DBIDIOM_SQLSERVER_PORT:-14330}
dotnet stubs/SqlServer/bin/Debug/net10.0/SqlServer.dll "$sqlserver_port" \
  "Host=127.0.0.1;Port=5432;Database=dbidiom;Username=dbidiom;Password=dbidiom" &
sqlserver_pid=$!
trap 'kill $sqlserver_pid 2>/dev/null || true' EXIT
for _ in $(seq 30); do (echo >"/dev/tcp/127.0.0.1/$sqlserver_port") 2>/dev/null && break; sleep 1; done

dotnet test tests/DbIdiom.Tests --no-build
