#!/bin/bash
# Starts MariaDB inside the test host's namespace (scripts/netns.sh) on 127.0.0.1:3306, with its
# own data directory and socket under $RDX_STATE (default /var/tmp/rdx), creates the database
# and its user if missing (anew with RDX_FRESH=1) and loads the schema (CREATE TABLE IF NOT EXISTS: safe to rerun) (RendaDex.Media.DAO/sql/schema.sql).
# "scripts/db.sh stop" stops it.
set -e
ROOT="$(cd "$(dirname "$0")/.." && pwd)"
STATE="${RDX_STATE:-/var/tmp/rdx}"
DATA="$STATE/mysql"
SOCK="$STATE/mysqld.sock"
NS="ip netns exec ${RDX_NS:-rdx}"
if [ "${1:-}" = "stop" ]; then
    [ -f "$STATE/mysqld.pid" ] && kill "$(cat "$STATE/mysqld.pid")" 2>/dev/null || true
    exit 0
fi
bash "$ROOT/scripts/netns.sh"
mkdir -p "$STATE"
if [ ! -d "$DATA/mysql" ]; then
    mariadb-install-db --no-defaults --datadir="$DATA" --user=root --auth-root-authentication-method=normal >/dev/null
fi
if ! mariadb-admin --no-defaults -S "$SOCK" -uroot ping >/dev/null 2>&1; then
    $NS mariadbd --no-defaults --user=root --datadir="$DATA" --socket="$SOCK" --pid-file="$STATE/mysqld.pid" \
        --bind-address=127.0.0.1 --port=3306 --old-mode=UTF8_IS_UTF8MB3,NO_NULL_COLLATION_IDS \
        --character-set-server=utf8mb4 --collation-server=utf8mb4_general_ci --lower-case-table-names=1 \
        --log-error="$STATE/mysqld.err" >/dev/null 2>&1 &
    for i in $(seq 1 60); do
        mariadb-admin --no-defaults -S "$SOCK" -uroot ping >/dev/null 2>&1 && break
        sleep 0.5
    done
fi
SQL="mariadb --no-defaults -S $SOCK -uroot"
# A test run (test.sh sets RDX_FRESH=1) starts on a new database, whatever an earlier run left in $STATE.
if [ "${RDX_FRESH:-}" = 1 ]; then $SQL -e "DROP DATABASE IF EXISTS rendadex"; fi
if ! $SQL -e "use rendadex" 2>/dev/null; then
    $SQL -e "CREATE DATABASE rendadex DEFAULT CHARACTER SET utf8mb4;
             CREATE USER IF NOT EXISTS 'rendadex'@'127.0.0.1' IDENTIFIED BY 'rendadex';
             CREATE USER IF NOT EXISTS 'rendadex'@'localhost' IDENTIFIED BY 'rendadex';
             GRANT ALL ON rendadex.* TO 'rendadex'@'127.0.0.1';
             GRANT ALL ON rendadex.* TO 'rendadex'@'localhost';"
fi
# The database upgrade (DbUpgradeService) runs its scripts under an account it makes for them.
$SQL -e "GRANT ALL ON rendadex.* TO 'rendadex'@'127.0.0.1', 'rendadex'@'localhost' WITH GRANT OPTION;
         GRANT CREATE USER ON *.* TO 'rendadex'@'127.0.0.1', 'rendadex'@'localhost';"
$SQL rendadex < "$ROOT/RendaDex.Media.DAO/sql/schema.sql"
echo "MariaDB: 127.0.0.1:3306 inside namespace rdx, database rendadex (socket $SOCK)"
