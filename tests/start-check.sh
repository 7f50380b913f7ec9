#!/usr/bin/env bash
# Start check: brings the site up with site/start.sh, asks for the home page and twice for a static file
# (the second answer comes from the module's file cache) and for a made box image, then runs of mixed requests and of a blocked file type,
# looks at the start-up log and stops the site.
set -uo pipefail
cd "$(dirname "$0")/.."
# the box images of a rounded-corner table are made by the library when it first builds one (BuilderTests does)
[ -f site/images/BOXFFFFE6/table-heading-bg.gif ] ||
    bash tests/run.sh -method MelraBex.Tests.BuilderTests.RoundedCornerTableGetsTheBoxImagesOfItsColour > /dev/null
url=$(bash site/start.sh | tail -1)
base=${url%HomePage.aspx}
fail=0
check() { if eval "$2"; then echo "start check ok: $1"; else echo "start check FAILED: $1"; fail=1; fi; }
page=$(curl -s -m 120 "$url")
check "the home page answers the 7902 page" 'grep -q "System Error! (Code: 7902)" <<<"$page"'
check "the page's links start at the site address" 'grep -q "src=\"${base}js/" <<<"$page"'
mdb() { for _ in $(seq 1 100); do [ "$(curl -s -m 60 -w "%{http_code}:%{size_download}" -o /dev/null "${base}data.mdb")" = "200:0" ] || return 1; done; }
check "the URL module ends a blocked file type (100 requests)" mdb
check "a folder is sent to its default page" 'curl -s -m 60 -i "${base}lib123/" | grep -q "^Location: /lib123/default.aspx"'
curl -s -m 60 -o /dev/null "${base}stylesheet.css"
css=$(curl -s -m 60 -i "${base}stylesheet.css")
check "a static file is sent by the URL module" 'grep -q "Cache-Control: public" <<<"$css" && grep -qF "$(cat site/stylesheet.css)" <<<"$css"'
check "a made box image is served" 'curl -s -m 60 "${base}images/BOXFFFFE6/table-heading-bg.gif" | cmp -s - site/Images/BOXFFFFE6/table-heading-bg.gif'
# 200 requests as a browser mixes them: the home page, a missing file, a new file (its first answer and a cached
# one) and a cached file; each file answer carries the file alone, with no error page after it
mix() {
    local i f u ok=0 ext=(css js html gif png jpg)
    for i in $(seq 1 40); do
        f=check$i.${ext[i % 6]}; printf 'file %d' "$i" > "site/$f"
        curl -s -m 120 -o /dev/null "$url"
        [ "$(curl -s -m 60 -w "%{http_code}" -o /dev/null "${base}nothere$i.css")" = 404 ] || ok=1
        for u in "$f" stylesheet.css "$f"; do curl -s -m 60 "$base$u" | cmp -s - "site/$u" || ok=1; done
        rm -f "site/$f"
    done
    return $ok
}
check "static files carry the file alone in a run of mixed requests" mix
check "the start-up log shows settings loaded and timers started" 'grep -q "PAGEPROPERTIES Total Pages" site/LogFiles/RuntimeReport.log && grep -q "AlarmTimer FiveMinutes" site/LogFiles/RuntimeReport.log && grep -q "BuildRuntimePersistentObjects End" site/LogFiles/RuntimeReport.log'
check "no error at the start" '[ ! -s site/LogFiles/RuntimeError.log ]'
bash site/start.sh --stop
exit $fail
