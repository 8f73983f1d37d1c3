#!/usr/bin/env bash
# Builds every project and runs the tests (README: "Build and test").
set -euo pipefail
cd "$(dirname "$0")/.."
dotnet test Selridex.slnx
