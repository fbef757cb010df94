#!/usr/bin/env bash
# Builds the program and the tests, then runs the tests under Mono (headless) with xunit's console runner.
set -eo pipefail
cd "$(dirname "$0")/.."
dotnet build tests/BelneLia.Ethylene.Downstream.Tests.csproj -v:q -nologo
out=tests/bin/Debug/net48
MONO_IOMAP=all xvfb-run -a mono "$out/xunit.console.exe" "$out/BelneLia.Ethylene.Downstream.Tests.dll" -noshadow -parallel none -verbose
