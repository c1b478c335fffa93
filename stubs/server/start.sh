#!/usr/bin/env bash
# Starts the shop's servers stand-in in the background (stop it with stop.sh): points the shop's host
# names at this machine in /etc/hosts and makes this machine trust the stand-in's certificate.
set -euo pipefail
here=$(cd "$(dirname "$0")" && pwd)
out="$here/bin/run"
mkdir -p "$out"
for host in www.elnera.example reader.elnera.example www.bookstore.example reader.bookstore.example; do
  grep -q "[[:space:]]$host\$" /etc/hosts || echo "127.0.0.1 $host" >> /etc/hosts
done
bash "$here/stop.sh"
dotnet build "$here/Server.csproj" -nologo -v q -o "$out" > "$here/bin/build.log" 2>&1 || { cat "$here/bin/build.log"; exit 1; }
setsid nohup dotnet "$out/Elnera.ServerStandIn.dll" "$here/bin/cert.pem" < /dev/null > "$here/bin/server.log" 2>&1 &
echo $! > "$here/bin/server.pid"
for _ in $(seq 1 100); do
  if [ -f "$here/bin/cert.pem" ] && (exec 3<>/dev/tcp/127.0.0.1/443) 2>/dev/null; then
    if ! cmp -s "$here/bin/cert.pem" /usr/local/share/ca-certificates/elnera-stand-in.crt; then
      mkdir -p /usr/local/share/ca-certificates
      cp "$here/bin/cert.pem" /usr/local/share/ca-certificates/elnera-stand-in.crt
      update-ca-certificates > /dev/null 2>&1
    fi
    echo "server stand-in: up on 127.0.0.1:443"
    exit 0
  fi
  sleep 0.2
done
cat "$here/bin/server.log"
echo "server stand-in: did not start"
exit 1
