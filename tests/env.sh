#!/bin/bash
# Run by run.sh in a mount namespace of its own: the PC side in namespace $NS (10.77.0.1),
# the units in ${NS}u (10.77.0.11-.20); each tests/env/*.sh starts one stand-in or server.
ROOT=$PWD
export UNITS_NS=${NS}u PC_ADDR=10.77.0.1
export MONO_IOMAP=all MONO_EVENTLOG_TYPE=local:/tmp/$NS-eventlog
mkdir -p /usr/share/CR "/CR Data" /tmp/$NS-eventlog
mount -t tmpfs tmpfs /usr/share/CR; mount -t tmpfs tmpfs "/CR Data"
cleanup() {
    kill $(jobs -p) 2>/dev/null; wait 2>/dev/null
    ip netns del $NS 2>/dev/null; ip netns del $UNITS_NS 2>/dev/null
}
trap cleanup EXIT
ip netns del $NS 2>/dev/null; ip netns del $UNITS_NS 2>/dev/null
ip netns add $NS; ip -n $NS link set lo up
ip -n $NS link add pc0 type veth peer name units0
ip -n $NS addr add $PC_ADDR/24 dev pc0; ip -n $NS link set pc0 up
ip netns add $UNITS_NS; ip -n $NS link set units0 netns $UNITS_NS; ip -n $UNITS_NS link set lo up
for i in $(seq 11 20); do ip -n $UNITS_NS addr add 10.77.0.$i/24 dev units0; done
ip -n $UNITS_NS link set units0 up
ip -n $NS route add default via 10.77.0.254 dev pc0
for f in tests/env/*.sh; do [ -e "$f" ] && . "$f"; done
ip netns exec $NS xvfb-run -a mono ~/.nuget/packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe \
    tests/bin/Debug/net48/Toolbox.Tests.dll "$@" | tee /tmp/$NS-xunit.txt
rc=${PIPESTATUS[0]}
sed -n 's/.*Total: \([0-9]*\), Errors: \([0-9]*\), Failed: \([0-9]*\), Skipped: \([0-9]*\).*/\1 \2 \3 \4/p' /tmp/$NS-xunit.txt |
    awk '{ printf "%d passed, %d failed, %d skipped\n", $1 - $2 - $3 - $4, $2 + $3, $4 }'
exit $rc
