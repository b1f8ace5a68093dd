#!/usr/bin/env bash
# Starts the program on this machine against its stand-ins: SQLite in place of SQL Server (file
# API/local-data/dashboard.db) and the stand-in app (stubs/StandIn) on 127.0.0.1:5080 for the next
# CMS, the cache endpoints, reCAPTCHA and SMTP (port 2525). The program listens on 127.0.0.1:5000
# with the settings of API/appsettings.Local.json. Ctrl+C stops both.
set -euo pipefail
cd "$(dirname "$0")/.."
dotnet build Dashboard.Backend.sln -v quiet -nologo
dotnet stubs/StandIn/bin/Debug/net10.0/Dashboard.Backend.StandIn.dll &
trap 'kill $! 2>/dev/null' EXIT
cd API
mkdir -p local-data
export ASPNETCORE_ENVIRONMENT=Local DatabaseProvider=Sqlite ConnectionStrings__liveDb="Data Source=$PWD/local-data/dashboard.db"
dotnet run --no-build --no-launch-profile --urls http://127.0.0.1:5000
