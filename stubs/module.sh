#!/usr/bin/env bash
# Stand-in for the I/O module on its USB cable: builds the stand-in bootloader and the modem-lines
# library, links a pseudo-terminal at /dev/ttyUSB0 with the bootloader on its far end, runs the
# given command with the library preloaded (under Xvfb where there is no screen), then stops the
# stand-in. The module's flash is saved to $MODULE_FLASH. Needs root for /dev.
set -eu
here=$(cd "$(dirname "$0")" && pwd)
dotnet build -v q -nologo "$here/bootloader/bootloader.csproj"
mkdir -p "$here/bin"
gcc -shared -fPIC -O2 -o "$here/bin/modemlines.so" "$here/modemlines.c" -ldl

export MODULE_FLASH="$here/bin/flash.bin"
rm -f "$MODULE_FLASH"
socat PTY,link=/dev/ttyUSB0,raw,echo=0 EXEC:"mono $here/bootloader/bin/bootloader.exe $MODULE_FLASH" &
module=$!
trap 'kill $module' EXIT
while [ ! -e /dev/ttyUSB0 ]; do sleep 0.1; done

if [ -z "${DISPLAY:-}" ]; then
    set -- xvfb-run -a "$@"
fi
LD_PRELOAD="$here/bin/modemlines.so" "$@"
