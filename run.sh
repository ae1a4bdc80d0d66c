#!/usr/bin/env bash
# The shop and the Gracenote library in one script (see README.md):
#   ./run.sh test                  installs what is missing, builds, serves the shop and runs all tests
#   ./run.sh start                 serves the shop at http://127.0.0.1:8080/ until Ctrl-C
#   ./run.sh example ALBUM ARTIST  runs the Gracenote example against the stand-in of its site
set -e
cd "$(dirname "$0")"
root=$PWD
site=$root/001_FinalProject/src
work=$(mktemp -d)
pids=()
trap 'kill "${pids[@]}" 2>/dev/null; wait; rm -rf "$work"' EXIT
trap 'exit 130' INT TERM

install() {
    local packages="mono-devel mono-fastcgi-server4 nginx-light libmono-microsoft-web-infrastructure1.0-cil postgresql"
    dpkg -s $packages >/dev/null 2>&1 || { apt-get update && apt-get install -y $packages; }
}

database() {
    # a socket lock left by an unclean stop can block the start: drop it while the cluster is down, then start again
    pg_ctlcluster 15 main start 2>/dev/null || pg_ctlcluster 15 main status >/dev/null 2>&1 ||
        { rm -f /var/run/postgresql/.s.PGSQL.5432.lock; pg_ctlcluster 15 main start; }
    as_postgres() { su postgres -c "psql -qtAc \"$1\""; }
    [ "$(as_postgres "SELECT 1 FROM pg_roles WHERE rolname = 'shop'")" = 1 ] || as_postgres "CREATE ROLE shop LOGIN PASSWORD 'shop'"
    [ "$(as_postgres "SELECT 1 FROM pg_database WHERE datname = 'shop'")" = 1 ] || as_postgres "CREATE DATABASE shop OWNER shop"
    PGPASSWORD=shop psql -q -h 127.0.0.1 -U shop -d shop -f "$site/schema.sql"
}

serve() {
    install
    database
    dotnet build "$site" -v q -nologo
    cat > "$work/nginx.conf" <<CONF
daemon off;
pid $work/nginx.pid;
error_log $work/error.log;
events {}
http {
    access_log off;
    client_max_body_size 4m;
    server {
        listen 127.0.0.1:8080;
        root $site;
        location / {
            fastcgi_pass 127.0.0.1:9000;
            include /etc/nginx/fastcgi_params;
            fastcgi_param PATH_INFO "";
            fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
        }
    }
}
CONF
    fastcgi-mono-server4 --applications=/:"$site" --socket=tcp:127.0.0.1:9000 & pids+=($!)
    nginx -c "$work/nginx.conf" & pids+=($!)
    for i in $(seq 120); do
        curl -sf -o /dev/null http://127.0.0.1:8080/Home/About && return
        sleep 1
    done
    echo "The shop did not start" >&2
    exit 1
}

case "$1" in
    start)
        serve
        echo "The shop is at http://127.0.0.1:8080/ (Ctrl-C stops it)"
        wait
        ;;
    test)
        serve
        dotnet test "$root/tests"
        ;;
    example)
        install
        dotnet build "$root/stubs/GracenoteSite" -v q -nologo
        dotnet build "$root/002_allassemblies/src/example" -v q -nologo
        mono "$root/stubs/GracenoteSite/bin/Debug/net48/GracenoteSite.exe" 8081 & pids+=($!)
        until curl -sf -o /dev/null -x http://127.0.0.1:8081 "http://www.gracenote.com/search/?query=&search_type=album"; do sleep 0.2; done
        http_proxy=http://127.0.0.1:8081 mono "$root/002_allassemblies/src/example/bin/Debug/net48/example.exe" "$2" "$3"
        ;;
    *)
        sed -n '2,5p' "$0"
        exit 2
        ;;
esac
