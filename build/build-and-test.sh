#!/usr/bin/env bash
# Builds every project of the solution and runs the tests under mono (WinForms tests need a display: xvfb-run).
set -euo pipefail
cd "$(dirname "$0")/.."
dotnet build Obbenix.sln -c Debug -nologo -clp:"NoSummary;ErrorsOnly"
runner="${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net472/xunit.console.exe"
out=tests/Obbenix.Tests/bin/Debug
work=$(mktemp -d)
quiet=${TEST_QUIET_SECONDS:-420}

# Runs the tests (the arguments: xunit's filters), each test's start and end printed, its results into
# $work/$1.xml. A run that prints nothing for $quiet seconds hangs: its threads are printed (mono's
# SIGQUIT), it is stopped and run answers 124.
run() {
	local name=$1
	shift
	: > "$work/$name.log"
	xvfb-run -a -s "-screen 0 1280x1024x24" bash -c 'MONO_IOMAP=all mono "$@" & echo $! > "'"$work/pid"'"; wait $!' mono "$runner" "$out/Obbenix.Tests.dll" \
		-noshadow -parallel none -noautoreporters -verbose -xml "$work/$name.xml" "$@" > "$work/$name.log" 2>&1 &
	local job=$!
	tail -n +1 -f --pid=$job "$work/$name.log" &
	local shown=$! hung=0 status=0
	while kill -0 $job 2>/dev/null; do
		sleep 5
		if [ $(( $(date +%s) - $(stat -c %Y "$work/$name.log") )) -gt "$quiet" ]; then
			echo "No test has started or ended for $quiet s: the threads of the run, then the run is stopped."
			kill -QUIT "$(cat "$work/pid")" 2>/dev/null || true
			sleep 10
			! kill -0 $job 2>/dev/null || { hung=124; kill -KILL "$(cat "$work/pid")" 2>/dev/null || true; break; }
		fi
	done
	wait $job || status=$?
	wait $shown
	return $(( hung ? hung : status ))
}

status=0
run all || status=$?
if [ $status -eq 124 ]; then
	# The tests that had not started run in a new process; the hung one fails.
	skip=()
	while read -r test; do skip+=(-nomethod "$test"); done < <(sed -n 's/.*\(Obbenix\.Tests\.[^ (]*\).* \[STARTING\].*/\1/p' "$work/all.log" | sort -u)
	status=0
	run rest "${skip[@]}" || status=$?
fi
(python3 - "$work" <<'PY'
import os, re, sys, xml.etree.ElementTree as ET
work = sys.argv[1]
passed = failed = skipped = 0
def marked(log, mark):
    # The tests of a log with the mark (STARTING, FINISHED, FAIL), in their order; a theory's name holds its arguments.
    return re.findall(r"(Obbenix\.Tests\.[^\[]*?) \[" + mark + r"\]", log)
if os.path.exists(os.path.join(work, "all.xml")):
    runs = ["all"]
else:
    # The stopped run wrote no results: its ended tests are counted from its log.
    log = open(os.path.join(work, "all.log"), encoding="utf-8", errors="replace").read()
    started, ended, failing = (set(marked(log, mark)) for mark in ("STARTING", "FINISHED", "FAIL"))
    passed, failed = len(ended - failing), len(failing | (started - ended))
    runs = ["rest"] if os.path.exists(os.path.join(work, "rest.xml")) else []
for name in runs:
    a = ET.parse(os.path.join(work, name + ".xml")).getroot().find('assembly')
    passed += int(a.get('passed', 0))
    failed += int(a.get('failed', 0)) + int(a.get('errors', 0))
    skipped += int(a.get('skipped', 0))
# A hung run: its unended tests, and its threads as mono printed them, shortened (System's, Mono's and xunit's
# frames below a thread's top two are left out), last, where CI's shortened output still shows them.
for name in ("all", "rest"):
    path = os.path.join(work, name + ".log")
    log = open(path, encoding="utf-8", errors="replace").read() if os.path.exists(path) else ""
    if "Full thread dump:" not in log:
        continue
    started, ended = marked(log, "STARTING"), set(marked(log, "FINISHED"))
    print(f"The run '{name}' hung in: " + (", ".join(t for t in started if t not in ended) or "its exit, after its last test"))
    threads = []
    for line in log.split("Full thread dump:", 1)[1].splitlines():
        line = line.strip()
        if line.startswith('"'):
            threads.append((line.split('"')[1], []))
        elif line.startswith("at ") and threads:
            threads[-1][1].append(re.sub(r" (\[0x|<0x).*", "", line[3:]))
    for thread, frames in threads:
        own = [f for f in frames[2:] if not re.match(r"(System|Mono|Microsoft|Xunit|\(wrapper)", f)]
        if any(f.startswith("Obbenix.Tests") for f in frames):
            own = [f for f in frames[2:] if not f.startswith("(wrapper")]
        if own:
            print(thread + ": " + " < ".join(frames[:2] + own[:40]))
print(f"{passed} passed, {failed} failed, {skipped} skipped")
sys.exit(1 if failed else 0)
PY
) || status=$?
exit $status
