#!/bin/sh
# Stand-in for a game installation: lays out a game folder <folder> holding the placeholder gamemd.exe that the client looks for.
mkdir -p "$1" && echo "placeholder for the game's gamemd.exe" > "$1/gamemd.exe"
