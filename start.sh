#!/bin/bash
# Builds Bux_Service and serves it on http://127.0.0.1:8080/ in the foreground until stopped:
# nginx-light in front, mono-fastcgi-server4 behind it, run in run/ where c:\MyKU.ini is read.
set -e
cd "$(dirname "$0")"
dpkg -s mono-complete mono-fastcgi-server4 nginx-light >/dev/null 2>&1 ||
  { apt-get update && DEBIAN_FRONTEND=noninteractive apt-get install -y mono-complete mono-fastcgi-server4 nginx-light; }
dotnet build src/Bux_Service
mkdir -p run
cp -n src/Bux_Service/MyKU.ini 'run/c:\MyKU.ini'
app=$PWD/src/Bux_Service run=$PWD/run
cat > run/nginx.conf <<CONF
pid $run/nginx.pid;
error_log $run/nginx.log;
events {}
http {
  access_log off;
  server {
    listen 127.0.0.1:8080;
    root $app;
    location / {
      include /etc/nginx/fastcgi_params;
      fastcgi_param PATH_INFO "";
      fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
      fastcgi_pass 127.0.0.1:9000;
    }
  }
}
CONF
nginx -c "$run/nginx.conf"
trap 'nginx -c "$run/nginx.conf" -s stop' EXIT
cd run && fastcgi-mono-server4 /applications=/:"$app" /socket=tcp:127.0.0.1:9000
