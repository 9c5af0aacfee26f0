# Stand-in for the real PowerShell agent, which is not part of this source:
# it prints what the launcher hands it, one value a line, and ends.
param([int]$Port, [string]$VeriKlasoru)
$Port
$VeriKlasoru
$args
