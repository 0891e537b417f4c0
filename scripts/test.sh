#!/bin/bash
# Builds everything, starts the program (scripts/start.sh) and runs the tests of tests/ under Mono with xunit.console.
# Ends with a line "N passed, N failed".
ROOT="$(cd "$(dirname "$0")/.." && pwd)"
RUN="$ROOT/.run"
"$ROOT/scripts/start.sh" || exit 1
RUNNER="$(ls "${NUGET_PACKAGES:-$HOME/.nuget/packages}"/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe)"
mono "$RUNNER" "$ROOT/tests/DorneDex.Tests/bin/Debug/net48/DorneDex.Tests.dll" -noshadow "$@" 2>&1 | tee "$RUN/tests.log"
SUMMARY="$(grep -E "Total: [0-9]+" "$RUN/tests.log" | tail -1)"
num() { echo "$SUMMARY" | sed -nE "s/.*$1: ([0-9]+).*/\1/p"; }
TOTAL="$(num Total)"; FAILED="$(num Failed)"; ERRORS="$(num Errors)"; SKIPPED="$(num Skipped)"
TOTAL=${TOTAL:-0}; FAILED=$(( ${FAILED:-0} + ${ERRORS:-0} )); [ -z "$SUMMARY" ] && FAILED=1
echo "$(( TOTAL - FAILED - ${SKIPPED:-0} )) passed, $FAILED failed"
[ "$FAILED" = "0" ]
