#!/usr/bin/env bash
# Builds the tests and runs them under Mono on a virtual display (Application.StartupPath is the test output).
set -uo pipefail
cd "$(dirname "$0")/.."
dotnet build tests/EdTrainer.Tests -c Release -nologo -v q || exit 1
cd tests/EdTrainer.Tests/bin/Release/net48 || exit 1
MONO_IOMAP=all xvfb-run -a mono EdTrainer.Tests.exe -noColor "$@" | tee /tmp/edtrainer-tests.log
rc=${PIPESTATUS[0]}
summary=$(grep -o 'Total: [0-9]*, Errors: [0-9]*, Failed: [0-9]*, Skipped: [0-9]*' /tmp/edtrainer-tests.log | tail -1)
if [ -n "$summary" ]; then
  read -r total errors failed skipped <<< "$(echo "$summary" | grep -o '[0-9]\+' | tr '\n' ' ')"
  echo "$((total - errors - failed - skipped)) passed, $((errors + failed)) failed, $skipped skipped"
fi
exit "$rc"
