#!/bin/bash
# Starts the toolbox as installed: network namespaces and the stand-ins of tests/env/*.sh (the
# units of tests/data/units.conf, the SFTP server, ...) as the tests have them (tests/env.sh less
# its test run), APP_DATA seeded, then CrToolbox.exe in the PC namespace on $DISPLAY, or under
# Xvfb without one.
# NS names the namespaces (default tbrun and tbrunu). Build first: dotnet build tests/Toolbox.Tests.csproj
cd "$(dirname "$0")"
if [ -z "$START_INNER" ]; then
    export NS=${NS:-tbrun} START_INNER=1
    exec unshare -m --propagation private bash "$0" "$@"
fi
. <(sed '/xunit.console/,$d' tests/env.sh)
# What an installed toolbox has in APP_DATA besides the SFTP setting: its pack folders, and the
# registration already answered.
app=/usr/share/CR/Toolbox data="/CR Data/Toolbox"
mkdir -p $app "$data/Qmod" "$data/Tuner"
printf 'QMOD %s\nTUNER %s\n' "$data/Qmod" "$data/Tuner" > $app/directories.txt
printf 'INTERNAL off\nREGISTERNOSHOW on\n' > $app/internal.txt
exe=CrToolbox/bin/Debug/net48/CrToolbox.exe
if [ -n "$DISPLAY" ]; then
    ip netns exec $NS mono $exe
else
    ip netns exec $NS xvfb-run -a mono $exe
fi
