#!/usr/bin/env bash
# Builds every project of the solution and runs the tests under mono (WinForms tests need a display: xvfb-run).
set -euo pipefail
cd "$(dirname "$0")/.."
dotnet build Obbenix.sln -c Debug -nologo -clp:"NoSummary;ErrorsOnly"
runner="${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net472/xunit.console.exe"
out=tests/Obbenix.Tests/bin/Debug
result=$(mktemp --suffix=.xml)
status=0
MONO_IOMAP=all xvfb-run -a -s "-screen 0 1280x1024x24" mono "$runner" "$out/Obbenix.Tests.dll" -noshadow -parallel none -xml "$result" || status=$?
python3 - "$result" <<'PY'
import sys, xml.etree.ElementTree as ET
a = ET.parse(sys.argv[1]).getroot().find('assembly')
print(f"{int(a.get('passed'))} passed, {int(a.get('failed')) + int(a.get('errors', 0))} failed, {int(a.get('skipped'))} skipped")
PY
exit $status
