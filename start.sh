#!/bin/bash
# Starts SmartShell against the update server stand-in on this machine:
#   bash start.sh [minimumSmartShellVersion setupFileDownloadLocation]
# PUBLISHED=folder makes the server publish that folder instead (one that does not exist: no file list).
set -e
cd "$(dirname "$0")"
dotnet build stubs/SmartShellServer -nologo -v q
dotnet build stubs/PeerOrganizer -nologo -v q
export MONO_IOMAP=all PATH="$PWD/stubs:$PATH"
server=http://127.0.0.1:8080/PeerOrganizer
try=/tmp/SmartShell
published=${PUBLISHED:-$try/published}
if [ -z "$PUBLISHED" ]; then
	mkdir -p "$published"
	cp stubs/PeerOrganizer/bin/Debug/net48/PeerOrganizer.exe "$published"
	date > "$published/data.txt"
fi
mono stubs/SmartShellServer/bin/Debug/net48/SmartShellServer.exe "$server/" "$published" PeerOrganizer.exe "$@" &
trap "kill $!" EXIT
sleep 1 # let the server start listening
csharp -e "Microsoft.Win32.Registry.SetValue(@\"HKEY_CURRENT_USER\SOFTWARE\Northwind Tools\PeerOrganizer\", \"smartShellServer\", \"$server\");"
mkdir -p "$try/install"
cp src/bin/Debug/net48/* "$try/install" # SmartShell updates the folder it is installed in
cd "$try/install"
mono SmartShell.exe
sleep 1 # SmartShell has exited; give the application it started a moment
ls -l "$try/install"
