# Stands in for Ixvitec Learn's own script, which this repository doesn't hold.
param([switch]$StartHidden)
