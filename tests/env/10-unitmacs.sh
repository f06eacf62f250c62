# Gives each unit of tests/data/units.conf its own Ethernet address, as separate devices have: its
# IP moves from units0 to a macvlan with the unit's MAC, so the PC's ARP table holds the units'
# MACs after a ping sweep. Units answer ARP only for their own IP, and only units0 takes IP
# broadcasts (tc: drop 255.255.255.255 on the macvlans), so the device stand-in gets each once.
ip netns exec $UNITS_NS sysctl -qw net.ipv4.conf.all.arp_ignore=1 net.ipv4.conf.all.arp_announce=2 \
    net.ipv4.conf.all.promote_secondaries=1
for am in $(sed -n 's/^address = //p; s/^mac = //p' "$ROOT/tests/data/units.conf" | paste -d/ - -); do
    a=${am%/*}; d=u${a##*.}
    ip -n $UNITS_NS addr del $a/24 dev units0
    ip -n $UNITS_NS link add $d link units0 type macvlan mode bridge
    ip -n $UNITS_NS link set $d address $(echo ${am#*/} | tr - :) up
    ip -n $UNITS_NS addr add $a/24 dev $d
    # classic BPF: ld [30] (IP destination after the Ethernet header); == 255.255.255.255: drop
    ip netns exec $UNITS_NS tc qdisc add dev $d clsact
    ip netns exec $UNITS_NS tc filter add dev $d ingress protocol ip bpf da bytecode '4,32 0 0 30,21 0 1 4294967295,6 0 0 2,6 0 0 0'
done
