@rem Stand-in for the update installer named by messages.json: it installs nothing.
@echo This is the local stand-in for the JalsaVel update installer; nothing was installed.
@pause
