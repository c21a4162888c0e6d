#!/bin/bash
# Builds Bux_Service and runs its tests; installs Mono and MariaDB where missing, starts MariaDB
# and makes the database and user that Service1.connectstr names.
set -e
cd "$(dirname "$0")"
dpkg -s mono-complete mariadb-server >/dev/null 2>&1 ||
  { apt-get update && DEBIAN_FRONTEND=noninteractive apt-get install -y mono-complete mariadb-server; }
mariadb-admin ping >/dev/null 2>&1 || service mariadb start
mariadb -e "CREATE DATABASE IF NOT EXISTS consul;
  CREATE USER IF NOT EXISTS evisa@localhost; GRANT ALL ON consul.* TO evisa@localhost;
  CREATE USER IF NOT EXISTS evisa@'127.0.0.1'; GRANT ALL ON consul.* TO evisa@'127.0.0.1';"
dotnet test tests
