#!/usr/bin/env bash
# Starts everything the portal needs on this machine: PostgreSQL, the sign-in stand-in on
# https://localhost:5101, then the portal on https://localhost:5001 in the foreground.
# The seed (stubs/SignIn/seed.sql: the stand-in's admin user with every right) is applied once
# the portal has created the schema. Stops what it started on exit.
# With Authentication__AuthenticationType=SAML2 in the environment the portal signs in through the
# stand-in's SAML2 side (its metadata URL is Authentication:Saml2:IdPMetadata in src/appsettings.json).
set -euo pipefail
cd "$(dirname "$0")"

./.ci/postgres

# The ASP.NET development certificate, trusted so the portal's back channel reaches the
# sign-in stand-in.
dotnet dev-certs https >/dev/null 2>&1 || true
dotnet dev-certs https --trust >/dev/null 2>&1 || true
export SSL_CERT_DIR="$HOME/.aspnet/dev-certs/trust:/usr/lib/ssl/certs"

dotnet build CyteNix.slnx -v q -nologo

pids=()
cleanup() { for p in "${pids[@]}"; do kill "$p" 2>/dev/null || true; done; }
trap cleanup EXIT INT TERM

(cd stubs/SignIn && exec dotnet run --no-build) &
pids+=($!)

# Apply the seed once the schema exists.
(
  for i in $(seq 1 120); do
    if PGPASSWORD=cytenix psql -h localhost -U cytenix -d cytenix -qtAc 'select 1 from "SecurityUsers" limit 1' >/dev/null 2>&1; then
      PGPASSWORD=cytenix psql -h localhost -U cytenix -d cytenix -q -v ON_ERROR_STOP=1 -f stubs/SignIn/seed.sql
      exit 0
    fi
    sleep 1
  done
  echo "seed not applied: the schema did not appear" >&2
) &
pids+=($!)

cd src
dotnet run --no-build
