#!/usr/bin/env bash
# Builds, starts everything on a fresh database, runs the tests and stops what it started.
ROOT="$(cd "$(dirname "$0")/.." && pwd)"
cd "$ROOT"
bash scripts/stop.sh
FRESH=1 bash scripts/start.sh || { bash scripts/stop.sh; exit 1; }
dotnet test tests/Velveria.Tests.csproj -nologo
status=$?
bash scripts/stop.sh
exit $status
