#!/usr/bin/env bash
# Starts the web API on http://127.0.0.1:8080/ with what it needs on this machine:
# MariaDB (127.0.0.1:3307), Azurite blob storage (127.0.0.1:10000), the SMS gateway
# stand-in (127.0.0.1:8090), fastcgi-mono-server4 (127.0.0.1:9001) and nginx.
# Installs what is missing and builds first. Everything it runs keeps its files in .run/.
# FRESH=1 starts on a new, empty database.
set -euo pipefail
ROOT="$(cd "$(dirname "$0")/.." && pwd)"
RUN="$ROOT/.run"
cd "$ROOT"

packages=()
command -v mono >/dev/null || packages+=(mono-complete)
command -v fastcgi-mono-server4 >/dev/null || packages+=(mono-fastcgi-server4)
command -v nginx >/dev/null || packages+=(nginx-light)
command -v mariadbd >/dev/null || packages+=(mariadb-server)
if [ ${#packages[@]} -gt 0 ]; then
    apt-get update -qq
    DEBIAN_FRONTEND=noninteractive apt-get install -y -qq "${packages[@]}" >/dev/null
fi
[ -x node_modules/.bin/azurite-blob ] || npm ci --no-audit --no-fund --loglevel=error

dotnet build src/web.velveria.co.kr.csproj -nologo -v q

[ "${FRESH:-0}" = 1 ] && rm -rf "$RUN"
mkdir -p "$RUN/mail" "$RUN/azurite" "$RUN/nginx"
USER_NAME="$(id -un)"

start() { # name, command...: runs in the background, pid in .run/NAME.pid
    local name="$1"; shift
    setsid "$@" >"$RUN/$name.log" 2>&1 < /dev/null &
    echo $! > "$RUN/$name.pid"
}

wait_for() { # what, command
    for _ in $(seq 1 120); do
        if eval "$2" >/dev/null 2>&1; then return 0; fi
        sleep 1
    done
    echo "$1 did not start" >&2
    exit 1
}

# MariaDB
NEW_DB=0
if [ ! -d "$RUN/mysql/mysql" ]; then
    mariadb-install-db --no-defaults --datadir="$RUN/mysql" --user="$USER_NAME" --auth-root-authentication-method=normal >"$RUN/mysql-install.log" 2>&1
    NEW_DB=1
fi
start mariadb mariadbd --no-defaults --datadir="$RUN/mysql" --user="$USER_NAME" --port=3307 --bind-address=127.0.0.1 \
    --socket="$RUN/mysql.sock" --pid-file="$RUN/mysql/mariadbd.pid" --character-set-server=utf8mb4 --collation-server=utf8mb4_unicode_ci
wait_for MariaDB "mariadb-admin --no-defaults --socket='$RUN/mysql.sock' -uroot ping"
if [ "$NEW_DB" = 1 ]; then
    mariadb --no-defaults --socket="$RUN/mysql.sock" -uroot <<'SQL'
CREATE DATABASE velveria CHARACTER SET utf8mb4 COLLATE utf8mb4_unicode_ci;
CREATE USER 'velveria'@'127.0.0.1' IDENTIFIED BY 'velveria';
CREATE USER 'velveria'@'localhost' IDENTIFIED BY 'velveria';
GRANT ALL ON velveria.* TO 'velveria'@'127.0.0.1';
GRANT ALL ON velveria.* TO 'velveria'@'localhost';
SQL
    for f in db/*.sql; do
        mariadb --no-defaults --socket="$RUN/mysql.sock" -uroot --default-character-set=utf8mb4 velveria < "$f"
    done
fi

# Azurite (blob), SMS gateway stand-in
start azurite node_modules/.bin/azurite-blob --blobHost 127.0.0.1 --blobPort 10000 --location "$RUN/azurite" --skipApiVersionCheck --loose
start sms python3 stubs/SmsGateway/sms_gateway.py 8090 "$RUN/sms_outbox.txt"

# fastcgi-mono-server4 + nginx (work folder: the repository root, where Web.config's mail folder .run/mail is)
start fastcgi fastcgi-mono-server4 --applications=/:"$ROOT/src" --socket=tcp:127.0.0.1:9001
cat > "$RUN/nginx.conf" <<CONF
daemon off;
pid $RUN/nginx.pid;
error_log $RUN/nginx-error.log;
events {}
http {
    access_log off;
    client_body_temp_path $RUN/nginx/body;
    fastcgi_temp_path $RUN/nginx/fastcgi;
    proxy_temp_path $RUN/nginx/proxy;
    uwsgi_temp_path $RUN/nginx/uwsgi;
    scgi_temp_path $RUN/nginx/scgi;
    client_max_body_size 20m;
    server {
        listen 127.0.0.1:8080;
        root $ROOT/src;
        location / {
            fastcgi_pass 127.0.0.1:9001;
            include /etc/nginx/fastcgi_params;
            fastcgi_param PATH_INFO "";
            fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
        }
    }
}
CONF
start nginx nginx -c "$RUN/nginx.conf"

wait_for "Azurite" "curl -s http://127.0.0.1:10000/"
wait_for "SMS gateway stand-in" "curl -s http://127.0.0.1:8090/"
wait_for "The web API" "curl -sf http://127.0.0.1:8080/"
echo "Velveria web API: http://127.0.0.1:8080/"
