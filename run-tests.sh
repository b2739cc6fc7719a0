#!/bin/sh
# Builds the program and its tests, then runs every test under Mono.
set -e
cd "$(dirname "$0")"
command -v mono >/dev/null || { apt-get update && DEBIAN_FRONTEND=noninteractive apt-get install -y mono-complete; }
dotnet build tests/NetExpressUpdater.Tests.csproj
export MONO_REGISTRY_PATH="$(mktemp -d)" MONO_IOMAP=all
mono "${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe" tests/bin/Debug/net48/NetExpressUpdater.Tests.dll
