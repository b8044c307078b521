#!/usr/bin/env bash
# Stops what scripts/start.sh started.
ROOT="$(cd "$(dirname "$0")/.." && pwd)"
for pidfile in "$ROOT"/.run/*.pid; do
    [ -f "$pidfile" ] || continue
    pid="$(cat "$pidfile")"
    kill -- -"$pid" 2>/dev/null || kill "$pid" 2>/dev/null
    for _ in $(seq 1 30); do kill -0 "$pid" 2>/dev/null || break; sleep 0.5; done
    rm -f "$pidfile"
done
