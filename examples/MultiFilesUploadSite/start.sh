#!/usr/bin/env bash
# Serves this site: fastcgi-mono-server4 behind nginx on 127.0.0.1:$PORT (default 8080), K2 stand-in data in
# $K2_STANDIN_HOME (default: this folder). "./start.sh stop" stops both servers.
set -euo pipefail
site=$(cd "$(dirname "$0")" && pwd)
run=${TMPDIR:-/tmp}/multifilesupload-site
port=${PORT:-8080}
fcgi=${FCGI_PORT:-9000}

stop() {
  for name in nginx fastcgi; do
    if [ -f "$run/$name.pid" ]; then kill "$(cat "$run/$name.pid")" 2>/dev/null || true; rm -f "$run/$name.pid"; fi
  done
}
stop
[ "${1:-}" = stop ] && exit 0

mkdir -p "$run" "$site/bin"
dotnet build "$site/../../ObvaBex.Controls.MultiFilesUpload/ObvaBex.Controls.MultiFilesUpload.csproj" -nologo -v q
cp "$site"/../../ObvaBex.Controls.MultiFilesUpload/bin/Debug/net48/*.dll "$site/bin/"

export K2_STANDIN_HOME=${K2_STANDIN_HOME:-$site}
setsid fastcgi-mono-server4 /applications=/:"$site" /socket=tcp:127.0.0.1:$fcgi > "$run/fastcgi.log" 2>&1 < /dev/null &
echo $! > "$run/fastcgi.pid"

cat > "$run/nginx.conf" <<EOF
pid $run/nginx.pid;
error_log $run/nginx-error.log;
events {}
http {
  access_log $run/nginx-access.log;
  client_body_temp_path $run/body;
  fastcgi_temp_path $run/fastcgi;
  proxy_temp_path $run/proxy;
  scgi_temp_path $run/scgi;
  uwsgi_temp_path $run/uwsgi;
  client_max_body_size 50m;
  server {
    listen 127.0.0.1:$port;
    root $site;
    index Default.aspx;
    location / {
      include /etc/nginx/fastcgi_params;
      fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
      fastcgi_param PATH_INFO "";
      fastcgi_index Default.aspx;
      fastcgi_pass 127.0.0.1:$fcgi;
    }
  }
}
EOF
nginx -p "$run" -c "$run/nginx.conf" -e "$run/nginx-error.log"
echo "Serving http://127.0.0.1:$port/Default.aspx and /Designer.aspx (K2_STANDIN_HOME=$K2_STANDIN_HOME); stop: $0 stop"
