#!/usr/bin/env bash
# Builds everything (native stand-ins, plug-in, Ocean stand-in, example host, tests) and runs all tests under Xvfb.
set -uo pipefail
cd "$(dirname "$0")"
# Restore NuGet packages while the registry can still be reached
[ -n "${GALVOVAN_NETNS:-}" ] || dotnet restore -nologo -v q tests/galvoVan.Tests.csproj || exit 1
# The plug-in's server listens on a fixed loopback port: run in a network namespace of our own where one can be had
if [ -z "${GALVOVAN_NETNS:-}" ] && unshare -n true 2>/dev/null && command -v ip >/dev/null; then
	GALVOVAN_NETNS=1 exec unshare -n sh -c 'ip link set lo up && exec bash "$0" "$@"' "$0" "$@"
fi
bash stubs/native/build.sh tests/bin/Debug/net48 example/PetrelHost/bin/Debug/net48 || exit 1
dotnet build -nologo -v q tests/galvoVan.Tests.csproj || exit 1
runner="${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe"
MONO_IOMAP=drive xvfb-run -a mono "$runner" tests/bin/Debug/net48/galvoVan.Tests.dll -noshadow -parallel none "$@" | tee /tmp/galvoVan-tests.log
rc=${PIPESTATUS[0]}
sed -n 's/.*Total: \([0-9]*\), Errors: \([0-9]*\), Failed: \([0-9]*\).*/\1 \2 \3/p' /tmp/galvoVan-tests.log | tail -1 |
	awk '{ printf "%d passed, %d failed\n", $1-$2-$3, $2+$3 }'
exit $rc
