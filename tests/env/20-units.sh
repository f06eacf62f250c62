# Starts the device stand-in (stubs/device/units.py) in the units namespace with the units of
# tests/data/units.conf (the DX needs one more address, .20), then waits until the last one listens.
ip -n $UNITS_NS addr add 10.77.0.20/24 dev units0
ip netns exec $UNITS_NS python3 "$ROOT/stubs/device/units.py" "$ROOT/tests/data/units.conf" &
for i in $(seq 50); do
    ip netns exec $UNITS_NS ss -Hltn | grep -q '10.77.0.20:2728' && break
    sleep 0.1
done
