#!/usr/bin/env bash
# Builds the solution and runs every test project, then prints "N passed, N failed".
# On a fresh Debian machine (run as root) it first installs Mono, Xvfb (with xdotool and
# ImageMagick, which the upgrader's tests use to answer and look at its windows) and MariaDB where
# missing, and starts MariaDB with the tests' database.
set -u
cd "$(dirname "$0")"
need=""
command -v mono >/dev/null || need="$need mono-complete"
command -v xvfb-run >/dev/null || need="$need xvfb xauth"
command -v xdotool >/dev/null || need="$need xdotool"
command -v import >/dev/null || need="$need imagemagick"
command -v mysqld >/dev/null || need="$need mariadb-server"
if [ -n "$need" ]; then
  apt-get update -q && DEBIAN_FRONTEND=noninteractive apt-get install -y -q $need || exit 1
fi
bash tests/DataUtils.Tests/mariadb.sh || exit 1
dotnet build ExportAccount.sln -v q -nologo || exit 1
export MONO_IOMAP=all
passed=0; failed=0; status=0
for proj in tests/*/*.csproj; do
  out=$(xvfb-run -a dotnet test "$proj" --no-build 2>&1); rc=$?
  echo "$out" | grep -E "^(Passed|Failed)!|error|\[FAIL\]" | head -40
  line=$(echo "$out" | grep -E "(Passed|Failed)!  - Failed:" | tail -1)
  f=$(echo "$line" | sed -E 's/.*Failed: *([0-9]+).*/\1/'); p=$(echo "$line" | sed -E 's/.*Passed: *([0-9]+).*/\1/')
  [ -n "$line" ] || { f=1; p=0; echo "no test result from $proj"; }
  passed=$((passed + p)); failed=$((failed + f))
  [ $rc -eq 0 ] || status=1
done
echo "$passed passed, $failed failed"
[ $failed -eq 0 ] && exit $status || exit 1
