#!/bin/sh
# Waits a second (a script Mono runs for a name ending in .cmd).
sleep 1
