#!/bin/sh
# Stands in for the main program that starts AppUpgradeFrm.exe: when the upgrader starts it
# again, it notes the version it now finds.
cd "$(dirname "$0")" && echo "started $(date '+%F %T'), $(grep -i verctrl Version.INI)" >> started.log
