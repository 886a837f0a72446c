#!/usr/bin/env bash
# Builds unb64_rabis and runs it under mono as a user would: one test a job, then its error paths.
set -u
root=$(cd "$(dirname "$0")/.." && pwd)
exe=$root/src/unb64_rabis/unb64_rabis/bin/Debug/net48/unb64_rabis.exe
dotnet build "$root/src/unb64_rabis/unb64_rabis" -nologo -v q || { echo "0 passed, 1 failed"; exit 1; }
tmp=$(mktemp -d)
trap 'rm -rf "$tmp"' EXIT
passed=0 failed=0

# raw: a windows-1251 document, as RABIS-NP packs it in <sen:Object>
printf '<?xml version="1.0" encoding="windows-1251"?><doc>Пример текста</doc>' | iconv -f UTF-8 -t WINDOWS-1251 >"$tmp/raw"
# packed DIR: makes DIR holding a.b64, raw packed in base64
packed() { mkdir -p "$1"; echo "<rabis><sen:Object>$(base64 -w0 "$tmp/raw")</sen:Object></rabis>" >"$1/a.b64"; }
# run DIR ARGS...: runs the program in DIR, its output in $out and its exit code in $rc
run() { local dir=$1; shift; out=$(cd "$dir" && mono "$exe" "$@"); rc=$?; }
says() { [[ $out == *"$1"* ]]; }
usage() { says "Usage: unb64_rabis <file mask> (source dir) (destination dir)"; }
unpacked() { cmp -s "$tmp/raw" "$1"; }
check() {
    if "$2"; then passed=$((passed + 1)); echo "ok: $1"
    else failed=$((failed + 1)); echo "FAILED: $1 (exit $rc)"; printf '%s\n' "$out" | sed 's/^/    /'; fi
}

no_arguments() { run "$tmp"; [[ $rc == 255 ]] && usage; }
mask_only() {
    packed "$tmp/here"; run "$tmp/here" "*.b64"
    [[ $rc == 0 ]] && says "Output file: ./a.b64.xml" && unpacked "$tmp/here/a.b64.xml"
}
mask_and_source() { packed "$tmp/src"; run "$tmp" "*.b64" src; [[ $rc == 0 ]] && unpacked "$tmp/src/a.b64.xml"; }
mask_source_and_destination() {
    packed "$tmp/in"; mkdir "$tmp/out"; run "$tmp" "*.b64" in out
    [[ $rc == 0 ]] && unpacked "$tmp/out/a.b64.xml" && [[ ! -e $tmp/in/a.b64.xml ]]
}
missing_source() {
    local arguments
    for arguments in "nowhere" "nowhere ."; do
        run "$tmp" "*.b64" $arguments
        [[ $rc == 255 ]] && says "Source directory specified: nowhere does not exist" && usage || return 1
    done
}
missing_destination() {
    run "$tmp" "*.b64" . nowhere
    [[ $rc == 255 ]] && says "Destination directory specified: nowhere does not exist" && usage
}
file_without_tag() {
    packed "$tmp/mixed"; echo "<rabis>no object</rabis>" >"$tmp/mixed/b.b64"; run "$tmp" "*.b64" mixed
    [[ $rc == 0 ]] && says "Error processing file: mixed/b.b64" && says "<sen:Object> tag not found!" &&
        unpacked "$tmp/mixed/a.b64.xml" && [[ ! -e $tmp/mixed/b.b64.xml ]]
}

for t in no_arguments mask_only mask_and_source mask_source_and_destination missing_source missing_destination file_without_tag; do
    check "$t" "$t"
done
echo "$passed passed, $failed failed"
((failed == 0))
