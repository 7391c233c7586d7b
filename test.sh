#!/usr/bin/env bash
# Runs every test project one at a time (they bind the same port). TestSampleApplicationUI opens
# a WPF window, which Mono cannot show, so it is left out.
set -euo pipefail
cd "$(dirname "$0")"
status=0
for project in 006_InterLinqTest 004_InterLinqTest tests; do
    [ -d "$project" ] || continue
    dotnet test "$project" --filter "Name!=TestSampleApplicationUI" || status=1
done
exit $status
