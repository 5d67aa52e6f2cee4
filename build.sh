#!/usr/bin/env bash
# Builds every part and stand-in into build/, then runs the tests under Mono, in a time zone other than UTC and in Xvfb
# (for Windows Forms; -noreset keeps the server up between one program's exit and the next one's start).
# Ends on the line 'N passed, N failed'; fails when a test fails.
set -euo pipefail
cd "$(dirname "$0")"
dotnet build BatterySuite.slnx -nologo -v quiet
packages=$(dotnet nuget locals global-packages --list | sed 's/^global-packages: //')
set +e
TZ=Asia/Tokyo xvfb-run -a --server-args=-noreset mono "$packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe" tests/bin/BatterySuite.Tests.dll -noshadow | tee build/test-results.txt
set -e
total=$(sed -n 's/.*Total: \([0-9]*\), Errors: \([0-9]*\), Failed: \([0-9]*\).*/\1 \2 \3/p' build/test-results.txt | tail -1)
read -r all errors failed <<< "${total:-0 1 0}"
failed=$((failed + errors))
echo "$((all - failed)) passed, $failed failed"
[ "$failed" -eq 0 ] && [ "$all" -gt 0 ]
