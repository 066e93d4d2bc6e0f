#!/usr/bin/env bash
# Installs what is missing, builds, and runs all tests under Mono with a virtual display.
set -euo pipefail
cd "$(dirname "$0")"
./build.sh
xvfb-run -a mono "${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe" \
  tests/bin/Framework1.Tests.dll
