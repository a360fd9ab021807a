#!/usr/bin/env bash
# Builds every part and runs the tests under Mono, inside Xvfb.
set -euo pipefail
cd "$(dirname "$0")"

dotnet build TrayRunner.slnx

# The Windows API stand-in, under each name that Mono looks up; kernel32 resolves only preloaded.
stubs="$PWD/stubs/win32/bin"
mkdir -p "$stubs"
gcc -shared -fPIC -o "$stubs/libuser32.so" stubs/win32/win32.c -lgdiplus
cp "$stubs/libuser32.so" "$stubs/libUser32.so"
cp "$stubs/libuser32.so" "$stubs/libShell32.so"
export LD_LIBRARY_PATH="$stubs${LD_LIBRARY_PATH:+:$LD_LIBRARY_PATH}"

runner="$(dotnet nuget locals global-packages -l | sed 's/^global-packages: //')/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe"

# The tests get a HOME of their own: Mono's registry and app data stay out of the user's.
export HOME="$(mktemp -d)"
xvfb-run -a env LD_PRELOAD="$stubs/libuser32.so" mono "$runner" tests/bin/Debug/net48/Tests.dll -parallel none
