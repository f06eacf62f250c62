# Starts the device stand-in (stubs/device/units.py) in the units namespace with the units of
# tests/data/units.conf, then waits until the last one listens.
ip netns exec $UNITS_NS python3 "$ROOT/stubs/device/units.py" "$ROOT/tests/data/units.conf" &
for i in $(seq 50); do
    ip netns exec $UNITS_NS ss -Hltn | grep -q '10.77.0.20:2728' && break
    sleep 0.1
done
