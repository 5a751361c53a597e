#!/usr/bin/env bash
# Builds the solution and runs the tests under mono with xunit's net48 console runner.
set -euo pipefail
cd "$(dirname "$0")/.."
dotnet build Neon.slnx -nologo -v q
mono "${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe" \
	tests/bin/Debug/net48/Tests.dll -noshadow -parallel none "$@"
