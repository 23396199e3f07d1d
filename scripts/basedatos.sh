#!/usr/bin/env bash
# Starts MariaDB and makes the prodcepdi database, its user and its tables (src/Datos/prodcepdi.sql).
set -e
cd "$(dirname "$0")/.."
service mariadb status >/dev/null 2>&1 || service mariadb start >/dev/null
mysql -u root <<SQL
CREATE DATABASE IF NOT EXISTS prodcepdi;
CREATE USER IF NOT EXISTS 'timbrado'@'localhost' IDENTIFIED BY 'timbrado_clave';
GRANT ALL PRIVILEGES ON prodcepdi.* TO 'timbrado'@'localhost';
SQL
mysql -u root prodcepdi < src/Datos/prodcepdi.sql
