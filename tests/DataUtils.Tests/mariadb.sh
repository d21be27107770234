#!/bin/bash
# Installs (if missing) and starts a local MariaDB on 127.0.0.1:3306, then makes the database and
# user the MySqlHelper tests read (MYSQL_TEST_DATABASE / MYSQL_TEST_USER / MYSQL_TEST_PASSWORD).
# Run as root; safe to run again.
set -e
DB=${MYSQL_TEST_DATABASE:-exportaccount_test}
USR=${MYSQL_TEST_USER:-exportaccount}
PWD_=${MYSQL_TEST_PASSWORD:-exportaccount_pw}
if ! command -v mariadbd >/dev/null 2>&1; then
  apt-get update -q
  DEBIAN_FRONTEND=noninteractive apt-get install -y -q mariadb-server
fi
if ! mariadb-admin ping >/dev/null 2>&1; then
  service mariadb start >/dev/null 2>&1 || (mkdir -p /run/mysqld && chown mysql:mysql /run/mysqld \
    && (mysqld_safe --bind-address=127.0.0.1 >/dev/null 2>&1 &))
  for i in $(seq 1 60); do mariadb-admin ping >/dev/null 2>&1 && break; sleep 1; done
fi
mariadb-admin ping
mariadb -e "CREATE DATABASE IF NOT EXISTS \`$DB\`;
CREATE USER IF NOT EXISTS '$USR'@'localhost' IDENTIFIED BY '$PWD_';
CREATE USER IF NOT EXISTS '$USR'@'127.0.0.1' IDENTIFIED BY '$PWD_';
GRANT ALL ON \`$DB\`.* TO '$USR'@'localhost';
GRANT ALL ON \`$DB\`.* TO '$USR'@'127.0.0.1';"
