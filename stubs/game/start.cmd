@rem Stand-in for the game build: appends the command line it was started with to launches.log beside itself.
@echo %*>> "%~dp0launches.log"
