# SFTP server (sourced by tests/env.sh): Debian's sshd with its own config, host key and a
# throw-away account, chrooted to a pack tree made here; sftp.txt in APP_DATA points at it.
SFTP_DIR=/run/${NS:-tb}-sftp SFTP_PORT=2222 SFTP_USER=tbsftp SFTP_PASS=tbsftp-pw
rm -rf $SFTP_DIR; mkdir -p $SFTP_DIR/root /run/sshd /usr/share/CR/Toolbox
id -u $SFTP_USER >/dev/null 2>&1 || useradd -m $SFTP_USER
echo "$SFTP_USER:$SFTP_PASS" | chpasswd
ssh-keygen -q -t ed25519 -N '' -f $SFTP_DIR/hostkey
cat > $SFTP_DIR/sshd_config <<END
ListenAddress 127.0.0.1
Port $SFTP_PORT
HostKey $SFTP_DIR/hostkey
PidFile $SFTP_DIR/sshd.pid
UsePAM no
PasswordAuthentication yes
KbdInteractiveAuthentication no
PubkeyAuthentication no
AllowUsers $SFTP_USER
Subsystem sftp internal-sftp
ForceCommand internal-sftp
ChrootDirectory $SFTP_DIR/root
END
# The tree: the lists VersionInfo.Read (FW_PACK, SOFTWARE) and ManualsInfo.Read (MANUALS) parse,
# and the files they name.
python3 - $SFTP_DIR/root <<'END'
import os, sys, zipfile
root = sys.argv[1]
def put(path, data):
    path = os.path.join(root, path.lstrip('/'))
    os.makedirs(os.path.dirname(path), exist_ok=True)
    if path.endswith('.zip'):
        with zipfile.ZipFile(path, 'w') as z:
            for name, text in data.items():
                z.writestr(name, text)
    else:
        open(path, 'w').write(data)
put('/fw_pack/version.txt', 'QMOD\n3.2.1|qmod_3.2.1.zip\n3.2.2|qmod_3.2.2.intl.zip\n\n'
    'QIPD_DEC\n2.1.0|qipd_dec_2.1.0.zip\n\nQIPD_DEC_FULL\n1.20|qipd_dec_full_1.20.zip\n')
put('/fw_pack/QMOD/qmod_3.2.1.zip', {'qmodconfig-3.2.1.txt': 'qmod 3.2.1\n'})
put('/fw_pack/QMOD/qmod_3.2.2.intl.zip', {'qmodconfig-3.2.2.txt': 'qmod 3.2.2\n'})
put('/fw_pack/QIPD_DEC/qipd_dec_2.1.0.zip', {'qipdconfig-2.1.0.txt': 'qipd 2.1.0\n',
    'QIP-D_V2.1.0.s37': 'S00600004844521B\n', 'QIP-D_BL_V1.0.5.s37': 'S00600004844521B\n'})
put('/fw_pack/QIPD_DEC_FULL/qipd_dec_full_1.20.zip', {'HD4IP_Full_V120.bin': 'full 1.20\n'})
put('/software/version.txt', 'TOOLBOX\n9.9.9|RalsaRa_Setup_9.9.9.exe\n')
put('/software/TOOLBOX/RalsaRa_Setup_9.9.9.exe', 'installer 9.9.9\n')
# RalsaRa_Guide.pdf is listed but missing, as a server may have it.
put('/manuals/files.txt', 'QMOD\nQMOD_Manual.pdf\nTOOLBOX\nRalsaRa_PM.pdf\nRalsaRa_Guide.pdf\n')
put('/manuals/QMOD/QMOD_Manual.pdf', '%PDF-1.4\n')
put('/manuals/TOOLBOX/RalsaRa_PM.pdf', '%PDF-1.4\n')
END
chmod -R go+rX $SFTP_DIR/root
printf 'HOST 127.0.0.1\nPORT %s\nUSER %s\nPASSWORD %s\n' $SFTP_PORT $SFTP_USER $SFTP_PASS > /usr/share/CR/Toolbox/sftp.txt
${NS:+ip netns exec $NS} /usr/sbin/sshd -D -f $SFTP_DIR/sshd_config -E $SFTP_DIR/sshd.log &
for i in $(seq 50); do
    ${NS:+ip netns exec $NS} bash -c "exec 3<>/dev/tcp/127.0.0.1/$SFTP_PORT" 2>/dev/null && break; sleep 0.1
done
