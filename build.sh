#!/usr/bin/env bash
# Installs the Debian packages that are missing (as root), then builds the solution into bin/.
set -euo pipefail
cd "$(dirname "$0")"
packages="mono-devel libgdiplus libtaoframework-opengl-cil-dev libtaoframework-freeglut-cil-dev
  libglut3.12 freeglut3-dev libglu1-mesa libgl1-mesa-dri xvfb xauth"
missing=$(for p in $packages; do
  dpkg-query -W -f='${Status}' "$p" 2>/dev/null | grep -q "install ok installed" || echo "$p"; done)
if [ -n "$missing" ]; then
  apt-get update -qq
  DEBIAN_FRONTEND=noninteractive apt-get install -y -qq $missing
fi
dotnet build Framework1.sln -nologo -v q
