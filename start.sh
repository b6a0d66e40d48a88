#!/usr/bin/env bash
# Runs SendToHub5 against the TPC stand-in: builds if needed, starts the stand-in (--legacy for a
# legacy server), runs the program, and stops the stand-in when the program exits.
#   ./start.sh [--legacy]
cd "$(dirname "$0")"
[ -f 001_SendToHub5/bin/Debug/net48/SendToHub5.exe ] && [ -f stubs/TpcStandIn/bin/Debug/net48/TpcStandIn.exe ] \
    || dotnet build SendToHub5.sln || exit 1
root="$(stubs/start-tpc "$@")" || exit 1
run=""
[ -n "$DISPLAY" ] || run="xvfb-run -a"
MONO_IOMAP=all $run mono 001_SendToHub5/bin/Debug/net48/SendToHub5.exe
status=$?
stubs/stop-tpc "$root"
exit $status
