#!/usr/bin/env bash
# The test command: sets up Mono and PostgreSQL (setup.sh), then builds and runs the tests.
set -euo pipefail
cd "$(dirname "$0")"
bash setup.sh examples/Blog/Blog.sql
dotnet test tests/Jalnorel.Sdk.Tests.csproj
