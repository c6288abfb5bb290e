#!/usr/bin/env bash
# Installs what is missing (Debian packages), builds the library and its tests, starts the
# services the tests use (CUPS-PDF printer, vsftpd on 127.0.0.1, the user32 stand-in) and runs
# all tests under Mono and Xvfb. Exits non-zero when the build or a test fails.
set -euo pipefail
cd "$(dirname "$0")"

packages="mono-runtime mono-devel libmono-system-windows-forms4.0-cil libmono-system-design4.0-cil
  xvfb xauth cups printer-driver-cups-pdf vsftpd"
missing=$(for p in $packages; do
    dpkg-query -W -f='${Status}' "$p" 2>/dev/null | grep -q 'install ok installed' || echo "$p"; done)
if [ -n "$missing" ]; then
    apt-get update -qq
    DEBIAN_FRONTEND=noninteractive apt-get install -y -qq $missing >/dev/null
fi

# The user32 stand-in, found by Mono as libuser32.so on LD_LIBRARY_PATH.
cc -shared -fPIC -o stubs/user32/libuser32.so stubs/user32/user32.c

# The PDF printer, default for AdvDataGridView.Print.
pgrep -x cupsd >/dev/null || /usr/sbin/cupsd
for i in $(seq 1 20); do lpstat -r >/dev/null 2>&1 && break; sleep 0.5; done
lpadmin -p PDF -v cups-pdf:/ -E -P /usr/share/ppd/cups-pdf/CUPS-PDF_opt.ppd
lpadmin -d PDF

# An anonymous, read-only FTP server on 127.0.0.1 serving tests/data.
ftp_root=$(mktemp -d)
cp tests/data/* "$ftp_root"/
chmod 555 "$ftp_root"
mkdir -p /var/run/vsftpd/empty
ftp_port=$(python3 -c 'import socket; s=socket.socket(); s.bind(("127.0.0.1", 0)); print(s.getsockname()[1])')
cat > "$ftp_root.conf" <<CONF
listen=YES
listen_address=127.0.0.1
listen_port=$ftp_port
anonymous_enable=YES
anon_root=$ftp_root
no_anon_password=YES
local_enable=NO
write_enable=NO
pasv_enable=YES
pasv_address=127.0.0.1
seccomp_sandbox=NO
background=NO
secure_chroot_dir=/var/run/vsftpd/empty
CONF
/usr/sbin/vsftpd "$ftp_root.conf" &
ftp_pid=$!
for i in $(seq 1 50); do (exec 3<>"/dev/tcp/127.0.0.1/$ftp_port") 2>/dev/null && break; sleep 0.1; done
trap 'kill $ftp_pid 2>/dev/null || true; rm -rf "$ftp_root" "$ftp_root.conf"' EXIT
export HELPERLIBRARY_TEST_FTP_SERVER="127.0.0.1:$ftp_port"

dotnet build tests/HelperLibrary.Tests -nologo -v q -clp:ErrorsOnly

export LD_LIBRARY_PATH="$PWD/stubs/user32${LD_LIBRARY_PATH:+:$LD_LIBRARY_PATH}"
runner="${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe"
status=0
xvfb-run -a mono "$runner" tests/HelperLibrary.Tests/bin/Debug/net48/HelperLibrary.Tests.dll | tee test-output.log || status=$?
# One closing line in the plain form: "N passed, N failed".
sed -n 's/.*Total: \([0-9]*\), Errors: \([0-9]*\), Failed: \([0-9]*\), Skipped: \([0-9]*\).*/\1 \2 \3 \4/p' test-output.log |
    { read -r total errors failed skipped && echo "tests: $((total - errors - failed - skipped)) passed, $((errors + failed)) failed, $skipped skipped"; }
exit $status
