# Check script of a sample app: exit code 0 when install.ps1 has installed it.
$app = [System.IO.Path]::GetFileNameWithoutExtension($PSCommandPath)
if (Test-Path (Join-Path ([System.IO.Path]::GetTempPath()) "$app.installed")) { exit 0 }
exit 1
