#!/usr/bin/env bash
# Builds every project, starts the SQL Server stand-in on a free port with a fresh data folder,
# runs the tests under Mono and stops the stand-in.
set -euo pipefail
cd "$(dirname "$0")/.."
dotnet build BackEnd.slnx
bin=tests/bin/Debug/net48
cp "$(dotnet nuget locals global-packages -l | sed 's/^global-packages: //')"xunit.runner.console/2.9.3/tools/net48/* $bin/
data=$(mktemp -d)
dotnet stubs/SqlServer/bin/Debug/net10.0/SqlServer.dll sa 'Test#Pass1' "$data" 0 > "$data/log" &
trap "kill $!; rm -rf '$data'" EXIT
for i in $(seq 100); do grep -q listening "$data/log" && break; sleep 0.2; done
export SQLSERVER=$(sed -n 's/^listening on //p' "$data/log") SQLUSER=sa SQLPASSWORD='Test#Pass1'
status=0
MONO_IOMAP=all mono $bin/xunit.console.exe $bin/Tests.dll | tee $bin/result.txt || status=$?
read total errors failed skipped < <(grep 'Total:' $bin/result.txt | grep -o '[0-9]\+' | head -4 | xargs)
echo "$((total - errors - failed - skipped)) passed, $((errors + failed)) failed, $skipped skipped"
exit $status
