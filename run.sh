#!/usr/bin/env bash
# Builds the web project and serves src/WebApplication1 at http://127.0.0.1:$PORT/Test.aspx
# (PORT defaults to 8080): Debian's fastcgi-mono-server4 behind nginx, both stopped on Ctrl-C.
set -eu
cd "$(dirname "$0")"
port=${PORT:-8080}
dotnet build src/WebApplication1/WebApplication1.csproj -nologo -v q
tmp=$(mktemp -d)
trap 'kill $(jobs -p) 2>/dev/null; wait; rm -rf "$tmp"' EXIT
trap 'exit 0' INT TERM
cat > "$tmp/nginx.conf" <<CONF
user root;
daemon off;
pid $tmp/nginx.pid;
error_log $tmp/error.log;
events {}
http {
  access_log off;
  client_body_temp_path $tmp/body;
  fastcgi_temp_path $tmp/fastcgi;
  proxy_temp_path $tmp/proxy;
  uwsgi_temp_path $tmp/uwsgi;
  scgi_temp_path $tmp/scgi;
  server {
    listen 127.0.0.1:$port;
    location / {
      include /etc/nginx/fastcgi_params;
      fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
      fastcgi_param PATH_INFO "";
      fastcgi_pass unix:$tmp/fastcgi.sock;
    }
  }
}
CONF
fastcgi-mono-server4 /applications=/:"$PWD/src/WebApplication1" /socket=unix:"$tmp/fastcgi.sock" &
nginx -c "$tmp/nginx.conf" -p "$tmp" &
echo "Serving http://127.0.0.1:$port/Test.aspx"
wait
