@echo off
rem SystemLogGet: writes the Windows System and Application event logs of the last N days
rem (its argument, the day count LogUpLoadTask passes; 2 without one) as tab-separated .xls
rem files into this folder, which the log upload then zips with the program logs.
set days=%~1
if "%days%"=="" set days=2
for %%L in (System Application) do powershell -NoProfile -ExecutionPolicy Bypass -Command "Get-WinEvent -FilterHashtable @{LogName='%%L'; StartTime=(Get-Date).AddDays(-%days%)} -ErrorAction SilentlyContinue | Select-Object TimeCreated,LevelDisplayName,ProviderName,Id,Message | Export-Csv -Path '%~dp0%%L.xls' -Delimiter ([char]9) -NoTypeInformation -Encoding UTF8"
