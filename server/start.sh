#!/usr/bin/env bash
# Starts vsftpd on FTP_HOST:FTP_PORT with server/vsftpd.conf, for the user FTP_USER whose
# login directory is FTP_ROOT. Run as root. The tests and the example read the same variables.
set -euo pipefail
FTP_HOST=${FTP_HOST:-127.0.0.1}
FTP_PORT=${FTP_PORT:-2121}
FTP_USER=${FTP_USER:-melvalor}
FTP_PASSWORD=${FTP_PASSWORD:-melvalor-pass}
FTP_ROOT=${FTP_ROOT:-/var/tmp/melvalor-ftp}
conf="$(cd "$(dirname "$0")" && pwd)/vsftpd.conf"

id "$FTP_USER" >/dev/null 2>&1 || useradd -d "$FTP_ROOT" -s /bin/bash "$FTP_USER"
echo "$FTP_USER:$FTP_PASSWORD" | chpasswd
mkdir -p "$FTP_ROOT" /var/run/vsftpd/empty
chown "$FTP_USER:" "$FTP_ROOT"

pkill -f "vsftpd .*-olisten_port=$FTP_PORT\$" || true
sleep 0.2
vsftpd "$conf" -olisten_address="$FTP_HOST" -olisten_port="$FTP_PORT"
for i in $(seq 50); do
  (exec 3<>"/dev/tcp/$FTP_HOST/$FTP_PORT") 2>/dev/null && exit 0
  sleep 0.1
done
echo "vsftpd did not start on $FTP_HOST:$FTP_PORT" >&2
exit 1
