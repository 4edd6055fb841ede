#!/usr/bin/env bash
# bash run.sh test: every test; bash run.sh example: the example on example/samples.
# Installs Mono (and Python 3) from Debian's packages when missing, builds, runs under Mono with
# MONO_IOMAP=all while the VietQR stand-in listens on 127.0.0.1:18080, then stops the stand-in.
set -eu
cd "$(dirname "$0")"
if ! command -v mono >/dev/null || ! command -v python3 >/dev/null; then
    apt-get update
    DEBIAN_FRONTEND=noninteractive apt-get install -y mono-complete python3
fi
python3 stubs/vietqr_server.py 18080 2>/dev/null &
trap "kill $!" EXIT
export MONO_IOMAP=all
case "${1:-test}" in
    test)
        dotnet build tests/EInvoiceBatchPrint.Tests.csproj
        packages=$(dotnet nuget locals global-packages -l | sed 's/^global-packages: //')
        mono "$packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe" tests/bin/Debug/net48/EInvoiceBatchPrint.Tests.dll
        ;;
    example)
        dotnet build example/EInvoiceBatchPrint.Example.csproj
        mono example/bin/Debug/net48/EInvoiceBatchPrint.Example.exe example/samples
        ;;
esac
