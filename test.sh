#!/usr/bin/env bash
# Runs every test project one at a time (they bind the same port). TestSampleApplicationUI opens
# a WPF window, which Mono cannot show, so it is left out.
set -uo pipefail
cd "$(dirname "$0")"
status=0
log=$(mktemp)
for project in InterLinqTestSampleApplication InterLinqTest tests; do
    dotnet test "$project" --filter "Name!=TestSampleApplicationUI" 2>&1 | tee -a "$log" || status=1
done
# One closing line over all projects: "N passed, N failed".
grep -E "^(Passed|Failed)! " "$log" | sed -E 's/.*Failed: +([0-9]+), Passed: +([0-9]+).*/\2 \1/' |
    awk '{ passed += $1; failed += $2 } END { printf "%d passed, %d failed\n", passed, failed }'
rm -f "$log"
exit $status
