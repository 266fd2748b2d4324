#!/bin/bash
# Builds the six parts, starts MariaDB with the schema, the stand-ins (stubs/servers) and Apache with mod_mono,
# leaving the API on http://127.0.0.1:44360/. Run as root. PRIVENEX_HOME holds the app, uploaded files and logs.
# "start.sh services" starts only MariaDB and the stand-ins.
set -euo pipefail
cd "$(dirname "$0")"
exec 3>&-  # a caller's lock (flock FILE start.sh holds it on fd 3) must not stay open in the servers started here
export MONO_IOMAP=all PRIVENEX_HOME=${PRIVENEX_HOME:-/srv/privenex}
WEB=004_PrivenexAvisodeCargaApiNet

if ! mysqladmin ping --silent 2>/dev/null; then
  mkdir -p /run/mysqld && chown mysql:mysql /run/mysqld
  (mysqld_safe >/dev/null 2>&1 &)
  for i in $(seq 60); do mysqladmin ping --silent 2>/dev/null && break; sleep 1; done
fi
mysql -e "CREATE DATABASE IF NOT EXISTS PrivenexAvisodeCarga;
  CREATE USER IF NOT EXISTS 'privenex'@'127.0.0.1' IDENTIFIED BY 'privenex';
  CREATE USER IF NOT EXISTS 'privenex'@'localhost' IDENTIFIED BY 'privenex';
  GRANT ALL ON PrivenexAvisodeCarga.* TO 'privenex'@'127.0.0.1';
  GRANT ALL ON PrivenexAvisodeCarga.* TO 'privenex'@'localhost';"
for f in db/*.sql; do mysql PrivenexAvisodeCarga < "$f"; done

[ -f stubs/servers/setup.sh ] && bash stubs/servers/setup.sh
[ -f stubs/servers/start.sh ] && bash stubs/servers/start.sh
[ "${1:-}" = services ] && exit 0

dotnet build $WEB/Privenex.AvisodeCargaApiNet.csproj -nodeReuse:false -v q -clp:ErrorsOnly

apache2 -f "$PWD/$WEB/apache.conf" -k stop 2>/dev/null && sleep 2 || true
mkdir -p "$PRIVENEX_HOME"/{app,archivos,pdf,logs,run}
rsync -a --delete $WEB/bin $WEB/Views $WEB/Global.asax $WEB/Web.config "$PRIVENEX_HOME/app/"
chown -R www-data:www-data "$PRIVENEX_HOME"
apache2 -f "$PWD/$WEB/apache.conf" -k start
for i in $(seq 90); do
  curl -sf -o /dev/null http://127.0.0.1:44360/api/Advanced/Index && break; sleep 2
done
curl -sf -o /dev/null http://127.0.0.1:44360/api/Advanced/Index && echo "API up on http://127.0.0.1:44360/"
