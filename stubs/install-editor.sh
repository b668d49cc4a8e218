#!/bin/sh
# Stand-in for the editor's own setup: copies the checker stand-in into DIR and records DIR as the
# editor's InstallFolder in Mono's registry files under $MONO_REGISTRY_PATH.
set -e
mkdir -p "$1"
dir=$(cd "$1" && pwd)
cp "$(dirname "$0")/checker.sh" "$dir/"
key="$MONO_REGISTRY_PATH/LocalMachine/software/cytavan_nv/subject/editor/x64"
mkdir -p "$key"
echo "<values><value name=\"InstallFolder\" type=\"string\">$dir/</value></values>" > "$key/values.xml"
