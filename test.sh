#!/usr/bin/env bash
# Builds the solution, starts the TPC stand-in on a fresh server root, runs the tests under Xvfb
# against it, stops the stand-in and exits with the tests' status.
set -e
cd "$(dirname "$0")"
dotnet build SendToHub5.sln
root="$(stubs/start-tpc)"
set +e
TPC_ROOT="$root" MONO_IOMAP=all xvfb-run -a dotnet test tests/SendToHub5.Tests/SendToHub5.Tests.csproj --no-build
status=$?
stubs/stop-tpc "$root"
exit $status
