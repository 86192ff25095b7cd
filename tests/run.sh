#!/usr/bin/env bash
# Builds everything and runs the tests: starts MariaDB if it is not running, makes a fresh test
# database from db/schema.sql and starts the authority's stand-in server (stubs/Hacienda) on
# 127.0.0.1, as tests/App.config expects; stops what it started when done.
set -euo pipefail
cd "$(dirname "$0")/.."
export MONO_IOMAP=all
# One run at a time on this machine: each run makes the test database anew.
exec 9>/tmp/facturacion-tests.lock
flock 9

dotnet build ViewDesktop.slnx

started_db=0
hacienda_pid=""
cleanup() {
    [ -n "$hacienda_pid" ] && kill "$hacienda_pid" 2>/dev/null || true
    [ "$started_db" = 1 ] && service mariadb stop >/dev/null || true
}
trap cleanup EXIT

if ! mysqladmin ping --silent >/dev/null 2>&1; then
    service mariadb start >/dev/null
    started_db=1
fi
mysql -uroot <<'SQL'
DROP DATABASE IF EXISTS facturacion_test;
CREATE DATABASE facturacion_test CHARACTER SET utf8mb4;
CREATE USER IF NOT EXISTS 'facturacion_test'@'localhost' IDENTIFIED BY 'facturacion_test';
CREATE USER IF NOT EXISTS 'facturacion_test'@'127.0.0.1' IDENTIFIED BY 'facturacion_test';
GRANT ALL ON facturacion_test.* TO 'facturacion_test'@'localhost';
GRANT ALL ON facturacion_test.* TO 'facturacion_test'@'127.0.0.1';
SQL
mysql -uroot facturacion_test < db/schema.sql

rm -rf /tmp/facturacion-tests && mkdir -p /tmp/facturacion-tests/mail

# The authority's stand-in, with the test company's API user (tests/App.config points at it).
mono stubs/Hacienda/bin/Debug/net48/Hacienda.exe 18080 "cpj-3-101-123456@stag.comprobanteselectronicos.go.cr" "clave-pruebas" \
    > /tmp/facturacion-tests/hacienda.log 2>&1 &
hacienda_pid=$!
for _ in $(seq 50); do grep -q "listening" /tmp/facturacion-tests/hacienda.log && break; sleep 0.2; done
grep -q "listening" /tmp/facturacion-tests/hacienda.log || { cat /tmp/facturacion-tests/hacienda.log; exit 1; }

dotnet test tests/Tests.csproj --no-build "$@"
