#!/bin/bash
# Points scores.example at this machine and trusts the score server stand-in's certificate.
# Run as root; running it again changes nothing.
set -euo pipefail
cd "$(dirname "$0")"
grep -q '^127\.0\.0\.1 scores\.example$' /etc/hosts || echo '127.0.0.1 scores.example' >> /etc/hosts
if ! cmp -s scores.example.crt /usr/local/share/ca-certificates/scores.example.crt; then
    cp scores.example.crt /usr/local/share/ca-certificates/scores.example.crt
    update-ca-certificates > /dev/null
fi
