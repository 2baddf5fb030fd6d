#!/usr/bin/env bash
# Builds the solution and runs the tests under Mono in a fresh working folder.
# Arguments go to the xunit runner (e.g. -class DorreZo.Tests.HeartbeatTests). The last line says
# "N passed, N failed".
set -uo pipefail
root=$(cd "$(dirname "$0")" && pwd)
dotnet build "$root/DorreZo.sln" -nologo -v q -clp:ErrorsOnly || exit 1
runner="${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe"
work=$(mktemp -d)
cd "$work"
# Mono now and then hangs when the runner shuts down; such a run is given one more try.
for attempt in 1 2; do
  timeout 300 mono "$runner" "$root/tests/DorreZo.Tests/bin/Debug/net48/DorreZo.Tests.dll" -noshadow -parallel none "$@" | tee "$work/out.txt"
  rc=${PIPESTATUS[0]}
  [ "$rc" -eq 124 ] || break
done
summary=$(grep -E "Total: [0-9]+" "$work/out.txt" | tail -1)
num() { echo "$summary" | sed -nE "s/.*$1: ([0-9]+).*/\1/p"; }
total=$(num Total); failed=$(num Failed); errors=$(num Errors); skipped=$(num Skipped)
echo "$(( ${total:-0} - ${failed:-0} - ${errors:-0} - ${skipped:-0} )) passed, $(( ${failed:-0} + ${errors:-0} )) failed"
[ -n "$summary" ] || exit 1
exit $rc
