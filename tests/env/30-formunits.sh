# A second QMOD and QIP-D for the form's batch jobs (tests/FormJobTests.cs): the device stand-in
# with tests/data/formunits.conf on the PC namespace's loopback, where the form reaches them as
# typed-in addresses.
ip netns exec $NS python3 "$ROOT/stubs/device/units.py" "$ROOT/tests/data/formunits.conf" &
for i in $(seq 50); do
    ip netns exec $NS ss -Hltn | grep -q '127.0.0.22:23' && break
    sleep 0.1
done
