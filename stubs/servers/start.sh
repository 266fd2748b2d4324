#!/bin/bash
# Starts the server stand-in (standin.py) and the SMTP stand-in (smtp.py, 127.0.0.1:2525) in the background, logs in
# $PRIVENEX_STANDIN_DIR/log (default /var/lib/privenex-standin/log), and waits until every port answers.
# Restarts them if already running; "start.sh stop" only stops them. Runs setup.sh when the host lines or the cert are missing.
D=${PRIVENEX_STANDIN_DIR:-/var/lib/privenex-standin}; L=$D/log; H=$(cd "$(dirname "$0")" && pwd); PY=${PYTHON:-python3}
mkdir -p "$L"
for p in standin smtp; do
  if [ -f "$L/$p.pid" ]; then
    pid=$(cat "$L/$p.pid"); kill "$pid" 2>/dev/null
    for i in $(seq 50); do kill -0 "$pid" 2>/dev/null || break; sleep 0.1; done
    rm -f "$L/$p.pid"
  fi
done
[ "$1" = stop ] && exit 0
{ [ -s "$D/server.crt" ] && grep -q mail3.empresa-correo.example "$D/server.ext" && grep -q mail3.empresa-correo.example /etc/hosts; } || sh "$H/setup.sh" || exit 1
nohup "$PY" -u "$H/standin.py" >> "$L/standin.log" 2>&1 < /dev/null & echo $! > "$L/standin.pid"
nohup /usr/bin/python3 -u -W ignore "$H/smtp.py" >> "$L/smtp.log" 2>&1 < /dev/null & echo $! > "$L/smtp.pid"
for p in 5080 5000 443 4000 30080 9275 2525; do
  for i in $(seq 100); do (exec 3<>/dev/tcp/127.0.0.1/$p) 2>/dev/null && continue 2; sleep 0.1; done
  echo "stand-in: port $p does not answer, see $L" >&2; exit 1
done
echo "stand-ins up: 5080 5000 443 4000 30080 9275 smtp 2525 (logs in $L)"
