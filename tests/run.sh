#!/usr/bin/env bash
# Builds the tool, runs it under Mono as the README's start command does on folders made here,
# and checks the files and log.txt. Ends with "N passed, N failed".
set -u
cd "$(dirname "$0")/.."
dotnet build src/ChangeFileEncoding/ChangeFileEncodingUtil -nologo -v q || exit 1
bin=src/ChangeFileEncoding/ChangeFileEncodingUtil/bin/Debug/net48
log=$bin/log.txt
tmp=$(mktemp -d)
trap 'rm -rf "$tmp"' EXIT
passed=0 failed=0

run() { MONO_IOMAP=all mono "$bin/ChangeFileEncodingUtil.exe" "$@"; }
has() { grep -qF -- "$1" "$log"; }
check() {
  if "$1"; then passed=$((passed + 1)); else failed=$((failed + 1)); echo "FAIL: $1"; cat "$log"; fi
}

conversion() {
  local d=$tmp/conversion; mkdir "$d"
  printf "ime;priimek\r\n\xe8\x9a\x9e 'x'   \r\nkonec;\r\n" > "$d/a.csv"
  printf "\x8eiga O'Neil" > "$d/b.csv"
  printf "x'y" > "$d/c.txt"
  run "$d" windows-1250 utf-8
  cmp -s "$d/a.csv" <(printf '\xef\xbb\xbfime;priimek;\n\xc4\x8d\xc5\xa1\xc5\xbe x;\nkonec;\n') &&
  cmp -s "$d/b.csv" <(printf '\xef\xbb\xbf\xc5\xbdiga ONeil;\n') &&
  cmp -s "$d/c.txt" <(printf "x'y") &&
  ! ls "$d"/*.backup 2>/dev/null &&
  head -n 1 "$log" | grep -q "Začetek pretvorbe" &&
  has "Datoteka $d/a.csv uspešno convertirana v encoding: utf-8" &&
  has "Datoteka $d/b.csv uspešno convertirana v encoding: utf-8"
}

wrong_argument_count() {
  run "$tmp" windows-1250
  has "Število podanih parametrov: 2" && has "Podani morajo biti točno trije parametri"
}

missing_folder() {
  run "$tmp/none" windows-1250 utf-8
  has "Mapa $tmp/none ne obstaja."
}

failed_conversion() {
  local d=$tmp/failed; mkdir "$d"
  printf "O'Neil\r\n" > "$d/a.csv"
  run "$d" windows-1250 no-such-encoding
  has "Zgodila se je napaka. Datoteka bo ostala nespremenjena." && has "Napaka: " &&
  cmp -s "$d/a.csv" <(printf "O'Neil\r\n")
}

check conversion
check wrong_argument_count
check missing_folder
check failed_conversion
echo "$passed passed, $failed failed"
[ "$failed" -eq 0 ]
