# The Tftpd32_CR service runs tftpd32.exe (stubs/tftpd32, found through PATH) in the folder
# "Exemplar Devices\Toolbox\" under the root, which Mono names "/Exemplar Devices/Toolbox\".
export PATH=$ROOT/stubs/tftpd32:$PATH
mkdir -p "/Exemplar Devices/Toolbox\\"
