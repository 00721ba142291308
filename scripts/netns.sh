#!/bin/bash
# Makes the project's own test host: network namespace "rdx", joined to this machine by a veth
# pair (10.77.0.1 here, 10.77.0.2 inside), with lo up inside. Does nothing when it exists.
# Needs root. Source it or run it; other scripts run their servers with: ip netns exec rdx ...
# Another name in $RDX_NS makes a second, separate test host (10.77.0.2 on its lo, no link here),
# e.g. for a second working copy whose tests run beside the first.
set -e
NS="${RDX_NS:-rdx}"
if [ "$NS" != rdx ]; then
    if ! ip netns list | grep -qw "$NS"; then
        ip netns add "$NS"
        ip netns exec "$NS" ip link set lo up
        ip netns exec "$NS" ip addr add 10.77.0.2/32 dev lo
    fi
elif ! ip netns list | grep -qw "$NS"; then
    ip netns add "$NS"
    ip link add rdx-host type veth peer name rdx-ns
    ip link set rdx-ns netns "$NS"
    ip addr add 10.77.0.1/24 dev rdx-host
    ip link set rdx-host up
    ip netns exec "$NS" ip addr add 10.77.0.2/24 dev rdx-ns
    ip netns exec "$NS" ip link set rdx-ns up
    ip netns exec "$NS" ip link set lo up
fi
