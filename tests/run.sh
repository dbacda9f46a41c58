#!/usr/bin/env bash
# Builds every project and runs the tests under Mono.
set -euo pipefail
cd "$(dirname "$0")/.."
dotnet build BackEnd.slnx
bin=tests/bin/Debug/net48
cp "$(dotnet nuget locals global-packages -l | sed 's/^global-packages: //')"xunit.runner.console/2.9.3/tools/net48/* $bin/
status=0
MONO_IOMAP=all mono $bin/xunit.console.exe $bin/Tests.dll | tee $bin/result.txt || status=$?
read total errors failed skipped < <(grep 'Total:' $bin/result.txt | grep -o '[0-9]\+' | head -4 | xargs)
echo "$((total - errors - failed - skipped)) passed, $((errors + failed)) failed, $skipped skipped"
exit $status
