#!/usr/bin/env bash
# Makes the Android update that main.xml's update_res_android points at (url file:///tmp/shooter-update,
# xml "update"): the manifest update.xml, the base zip of the files the client reads from
# persistentDataPath/game (Gui, cfg/SceneXml, settings, entities, fx, forbidden_words, lng) and the
# check file the client fetches after unzipping, from the client's encrypted copy of StreamingAssets
# (ClientStreamingAssets beside the built player). Usage: make_update.sh [outdir] [client assets dir]
set -e
out="${1:-/tmp/shooter-update}"
sa="${2:-$(cd "$(dirname "$0")/../.." && pwd)/player/bin/Debug/net10.0/ClientStreamingAssets}"
mkdir -p "$out"
tmp="$out/base.tmp.zip"
rm -f "$tmp"
files=()
for f in Gui cfg/SceneXml cfg/settings.xml cfg/entities.xml cfg/fx.xml cfg/forbidden_words.xml lng; do
    [ -e "$sa/$f" ] && files+=("$f")
done
(cd "$sa" && zip -qrX "$tmp" "${files[@]}")
crc=$(cksum < "$tmp" | cut -d' ' -f1)
rm -f "$out"/base-*.zip
mv "$tmp" "$out/base-$crc.zip"
printf '<?xml version="1.0" encoding="utf-8"?>\n<bundle name="base-%s.zip" crc="%s"/>\n' "$crc" "$crc" > "$out/base_info.xml"
printf '<?xml version="1.0" encoding="utf-8"?>\n<update>\n  <base name="base-%s.zip" crc="%s" checkinfo="base_info.xml" version="1"/>\n</update>\n' "$crc" "$crc" > "$out/update.xml"
