#!/bin/bash
# Builds both programs and the tests, then runs the tests in network namespaces of their own,
# with private APP_DATA and data folders. NS names the namespaces (default tb and tbu).
set -e
cd "$(dirname "$0")/.."
dotnet build tests/Toolbox.Tests.csproj -nologo -v q -clp:ErrorsOnly
export NS=${NS:-tb}
exec unshare -m --propagation private bash tests/env.sh "$@"
