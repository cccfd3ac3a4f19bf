# Install script of the sample apps, packed into each app's cabinet, e.g. with
#   gcab -c -n 11112222333344445555666677778888/SampleApp.CAB install.ps1
# The plug-in extracts it into a folder named after the cabinet and runs it with -command "install";
# it leaves <temp folder>/<app>.installed, which the app's check script looks for.
param([string]$command)
if ($command -eq "install")
{
    $app = Split-Path $PSScriptRoot -Leaf
    Set-Content -Path (Join-Path ([System.IO.Path]::GetTempPath()) "$app.installed") -Value (Get-Date)
    Write-Output "$app installed"
}
