#!/usr/bin/env bash
# Builds every part and runs the tests under Mono, inside Xvfb.
set -euo pipefail
cd "$(dirname "$0")"

dotnet build TrayRunner.slnx

runner="$(dotnet nuget locals global-packages -l | sed 's/^global-packages: //')/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe"

# The tests get a HOME of their own: Mono's registry and app data stay out of the user's.
export HOME="$(mktemp -d)"
xvfb-run -a mono "$runner" tests/bin/Debug/net48/Tests.dll -parallel none
