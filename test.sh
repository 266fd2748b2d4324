#!/bin/bash
# Builds every part and the tests, starts everything (start.sh), runs the xunit tests under Mono and prints
# "P passed, F failed". Exit code: 0 only when all tests pass.
set -uo pipefail
cd "$(dirname "$0")"
export MONO_IOMAP=all
bash start.sh || exit 1
dotnet build tests/Privenex.Tests/Privenex.Tests.csproj -nodeReuse:false -v q -clp:ErrorsOnly || exit 1
# The runner runs in the tests' own folder without an AppDomain, with the tests' settings as its config: in an AppDomain,
# Mono sometimes hands the code an empty appSettings.
B=tests/Privenex.Tests/bin/Debug/net48
cp "${NUGET_PACKAGES:-$HOME/.nuget/packages}"/xunit.runner.console/2.9.3/tools/net48/{xunit.console.exe,xunit.runner.utility.net452.dll,xunit.runner.reporters.net452.dll} $B/
cp $B/Privenex.Tests.dll.config $B/xunit.console.exe.config
(cd $B && mono xunit.console.exe Privenex.Tests.dll -noappdomain) 2>&1 | tee /tmp/privenex-tests.log
rc=${PIPESTATUS[0]}
line=$(grep -E "Total: [0-9]+" /tmp/privenex-tests.log | tail -1)
total=$(sed -E 's/.*Total: ([0-9]+).*/\1/' <<<"$line"); errors=$(sed -E 's/.*Errors: ([0-9]+).*/\1/' <<<"$line")
failed=$(sed -E 's/.*Failed: ([0-9]+).*/\1/' <<<"$line"); skipped=$(sed -E 's/.*Skipped: ([0-9]+).*/\1/' <<<"$line")
echo "$((total - failed - skipped)) passed, $((failed + errors)) failed"
exit $rc
