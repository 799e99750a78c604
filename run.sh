#!/usr/bin/env bash
# Builds and starts AmazonScraper under Mono (xvfb-run -a when there is no display), with the site
# stand-in serving the handmade pages in stubs/SitePages and the PA-API (stubs/SitePages/paapi.txt)
# through http_proxy, so the program runs without the internet; a pa.csv for the stand-in's account
# is given to the program while it runs, unless one is there. Set SITE=live to use the real network.
set -euo pipefail
cd "$(dirname "$0")"
dotnet build AmazonScraper.sln -c Debug -nologo -v q >/dev/null
export MONO_IOMAP=all
bin=src/AmazonScraper/bin/Debug/net48
if [ "${SITE:-standin}" != live ]; then
  port=${SITE_PORT:-18080}
  mono stubs/bin/Debug/net48/stubs.exe stubs/SitePages "$port" 86400 stubs/SitePages/paapi.txt standin-key standin-secret &
  site=$!
  pa="$PWD/$bin/pa.csv"; own=""
  [ -e "$pa" ] && own=1 || echo "standin-22,standin-key,standin-secret" > "$pa"
  trap 'kill $site 2>/dev/null; [ -n "$own" ] || rm -f "$pa"' EXIT
  export http_proxy=http://127.0.0.1:$port
fi
x=""; [ -z "${DISPLAY:-}" ] && x="xvfb-run -a"
cd "$bin"
$x mono AmazonScraper.exe "$@"
