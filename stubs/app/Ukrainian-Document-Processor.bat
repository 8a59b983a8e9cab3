#!/bin/sh
# Stand-in for the application's batch launcher: starts the application with Electron and returns.
electron . &
