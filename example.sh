#!/usr/bin/env bash
# Builds and starts the example plugin: each argument is a request path that the host passes
# through ASP.NET in-process; it prints each response.
set -euo pipefail
cd "$(dirname "$0")"
bash setup.sh examples/Blog/Blog.sql
build=$(dotnet build examples/Blog/Blog.csproj -nologo -v q 2>&1) || { echo "$build" >&2; exit 1; }
mono examples/Blog/bin/Blog.exe "$@"
