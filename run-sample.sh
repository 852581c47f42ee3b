#!/usr/bin/env bash
# Builds everything, then starts the platform stand-in with its sample seed and the agent (through
# the Windows host stand-in) on the sample Notes data, in the working folder sample-run/.
# Type "exit" to stop the agent; the platform stand-in stops with this script.
set -euo pipefail
root=$(cd "$(dirname "$0")" && pwd)
run="$root/sample-run"
dotnet build "$root/LotusNotesAgent.sln" -nologo -v q
mkdir -p "$run"
cp "$root/src/bin/Debug/net48/configuration.json" "$root"/stubs/Domino/sample/*.csv "$run/"
export NOTES_DATA="$root/stubs/Domino/sample" MONO_IOMAP=all
mono "$root/stubs/Platform/bin/Debug/net48/Platform.exe" 5080 "$root/stubs/Platform/sample-seed.json" "$run/uploads" > "$run/platform.log" &
trap 'kill $!' EXIT
cd "$run"
mono "$root/stubs/WindowsHost/bin/Debug/net48/WindowsHost.exe" -p sample-password
