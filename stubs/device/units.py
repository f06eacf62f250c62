#!/usr/bin/env python3
"""Stand-in for the units the toolbox talks to (QMOD, tuners, DXL, QIP-D and the other decoders,
DX): a device, not rebuilt. One process serves every unit of a config file, each on its own
address (in the units namespace, or on 127.0.0.x):

    python3 units.py units.conf

The config is INI-style, one [section] per unit:
    address  IP the unit binds            model  a CrModel name (QMOD-HDMI2, ATSC 4, QIP-D...) or DX
    mac      00-14-C8-15-00-01            name   unit name          id  serial number
    version  app version (QMOD: the UBI image; DX: the sign server)  boot  bootloader version
    devnum, dec_bl, dec_kernel, dec_app, dec_lib     decoder number and decoder pack versions
    uboot, kernel, edid, lcd, fpga, hwrev            QMOD: U-Boot ver, uname -r, EDID, LCD/keyboard,
                                                     audio FPGA version, HW_REV
    backdoor = yes                                   QMOD: no port 23, only the Linux shell
    channels                                         QIP-D channel map, one line each (indented)
A firmware image's version is the first line of the file when it is text, else the last _part of
its file name. The units keep what they are told (versions, env, files, channel map) in memory.
"""
import configparser, fnmatch, posixpath, re, shlex, socket, struct, sys, threading, time

QMODS = ('QIP-HDMI2', 'QIP-SDI2', 'QIP-SDI HDMI', 'QIP-YPB2')
BU_31932 = ('ATSC 4K', 'ATSC-SDI 4i', 'ATSC-SDI 4i ASI', 'IP-SDI 4i', 'ATSC-mini')
PATH = ('/bin', '/sbin', '/usr/bin', '/usr/sbin', '/mnt/cr')
CLO = '/mnt/aux/custom_reset.clo'
BOOTCMD = ('run setmii;run fan;run sclk3_600;nand read 0x81000000 0x00280000 0x220000;if iminfo; '
           'then bootm; else nand read 0x81000000 0x004A0000 0x220000;bootm;fi')
BOOTARGS = ('console=ttyO2,115200n8 noinitrd rootwait=1 mtdparts=omap2-nand.0:2432k(U-Boot)ro,'
            '128k(U-Boot_Env),4352k(Kernel)ro,204928k(File_System)ro,45m(auxfs),-(FPGA_Prog) '
            'ubi.mtd=File_System,2048 root=ubi0:crfs0 ro rootfstype=ubifs ubi.mtd=auxfs,2048 ip=off')


def version_of(data, name):
    head = bytes(data[:200]).split(b'\n')[0].strip()
    if head and all(32 <= c < 127 for c in head):
        return head.decode()
    return re.split(r'[_-]', posixpath.splitext(posixpath.basename(name))[0])[-1]


def tftp(src, host, port, name, buf, put):
    """Plain TFTP client (RFC 1350, octet mode): fetches name into buf, or sends buf as name."""
    s = socket.socket(socket.AF_INET, socket.SOCK_DGRAM)
    s.bind((src, 0))
    s.settimeout(2)
    dest, block = (host, port), 0
    pkt = struct.pack('!H', 2 if put else 1) + name.encode() + b'\0octet\0'
    try:
        while True:
            want = (4, block & 0xFFFF) if put else (3, block + 1 & 0xFFFF)
            for _ in range(5):
                s.sendto(pkt, dest)
                try:
                    data, peer = s.recvfrom(65536)
                except socket.timeout:
                    continue
                op, n = struct.unpack('!HH', data[:4])
                if op == 5:
                    raise OSError('server error: (%d) %s' % (n, data[4:].rstrip(b'\0').decode('latin-1')))
                if (op, n) == want:
                    dest = peer
                    break
            else:
                raise OSError('timeout')
            if put:
                if block and len(pkt) - 4 < 512:
                    return
                block += 1
                pkt = struct.pack('!HH', 3, block & 0xFFFF) + bytes(buf[(block - 1) * 512:block * 512])
            else:
                buf += data[4:]
                block += 1
                pkt = struct.pack('!HH', 4, n)
                if len(data) - 4 < 512:
                    s.sendto(pkt, dest)
                    return
    finally:
        s.close()


def chan_key(line):
    m = re.match(r'\S+://@[\d.]+:\d+ :\d+ :([\d.]+) :', line)
    return m and m.group(1).replace('.', '-')


class Unit:
    def __init__(self, c):
        self.c, self.addr, self.model, self.mac = c, c['address'], c['model'], c.get('mac', '00-14-C8-00-00-00').upper()
        qmod = self.model.startswith('QMOD-') or self.model in QMODS
        self.kind = 'dx' if self.model == 'DX' else 'qmod' if qmod else 'gt'
        self.app, self.boot = c.get('version', '1.00'), c.get('boot', '1.00')
        self.dec = {k: c.get('dec_' + k, '1.00') for k in ('bl', 'kernel', 'app', 'lib')}
        self.chmap, self.work = [l.strip() for l in c.get('channels', '').splitlines() if l.strip()], None
        self.um, self.um_hdr, self.down_until = 0, '', 0
        if self.kind == 'qmod':
            self.qmod_init()

    # ---- QMOD state: files, U-Boot env, NAND slots, UBI volumes; boot_up() derives what runs ----
    def qmod_init(self):
        c, elf = self.c, bytearray(b'\x7fELF')
        self.fs = {p: bytearray(elf) for p in ('/usr/sbin/fw_printenv', '/mnt/cr/functest.out',
                   '/mnt/cr/WrSPI.out', '/mnt/cr/cpu_stats_4.out', '/mnt/cr/cr_encoder.out',
                   '/mnt/cr/libapp_dm8168_arl.so.1', '/mnt/cr/clone.out')}
        self.fs['/mnt/cr/export_path.sh'] = bytearray(b'export PATH=$PATH:/mnt/cr\n')
        self.fs['/mnt/aux/errors/error_msg.txt'] = bytearray()
        self.fs['/mnt/aux/debug/it_configs.txt'] = bytearray(b'input=1 bitrate=19.39\n')
        self.fs[CLO] = self.clone_data(c.get('name', ''))
        self.links = {'/usr/sbin/fw_setenv': 'fw_printenv', '/mnt/cr/libapp_dm8168_arl.so': 'libapp_dm8168_arl.so.1'}
        self.dirs = {'/', '/dev', '/dev/shm', '/tmp', '/usr', '/mnt', '/mnt/aux'}
        self.dirs |= {posixpath.dirname(p) for p in list(self.fs) + list(self.links)}
        self.origin = {}
        self.env = {'bootcmd': BOOTCMD, 'bootargs': BOOTARGS, 'ver': c.get('uboot', 'U-Boot 2010.06'),
                    'HW_REV': c.get('hwrev', 'E1'), 'ipaddr': self.addr, 'ethaddr': self.mac.replace('-', ':')}
        kind = 'SDI' if 'SDI' in self.model else 'YPB' if 'YPB' in self.model else 'HDMI'
        k = ('uImage', c.get('kernel', '2.6.37-160210k'))
        self.nand = {('/dev/mtd3', 0): k, ('/dev/mtd3', 0x220000): k,
                     ('/dev/mtd6', 0): ('%s_MATRIX_%s.dat' % (kind, c.get('fpga', '1.0')), '')}
        self.vols = {'/dev/ubi0_0': self.app, '/dev/ubi0_1': self.app}
        self.edid, self.lcd = c.get('edid', '1.0'), c.get('lcd', '1.0')
        self.boot_up()

    def boot_up(self):
        e, bc = self.env, self.env.get('bootcmd', '')
        if 'set ver;' in bc:                # the U-Boot update script clears its variables
            for k in ('bootlngth', 'bootcrc', 'ver'):
                e.pop(k, None)
        if '$ftim' in bc:
            bc = e.get('ftim', '')
        if '$dbootcmd' in bc:
            e['bootcmd'] = bc = e.get('dbootcmd', '')
        # kernel slot as the update code implies (it writes the slot it boots next): mtd3 offset 0
        # holds what a bootcmd reading 0x004A0000 boots, offset 0x220000 what one reading 0x00280000 does
        slot = 0 if '4A0000' in bc.split('if')[0].upper() else 0x220000
        k = self.nand.get(('/dev/mtd3', slot)) or self.nand.get(('/dev/mtd3', 0x220000 - slot))
        self.kernel = k[1] if k else ''
        m = re.search(r'crfs(\d)', e.get('bootargs', ''))
        self.root = m.group(0) if m else 'crfs0'
        ver = self.vols['/dev/ubi0_%d' % (1 - int(self.root[-1]))]     # likewise ubi0_0 is crfs1
        for p in [p for p in self.fs if p.startswith('/dev/shm/')]:
            del self.fs[p]
        self.fs['/dev/shm/model.txt'] = bytearray(self.model.replace('-', ' ').encode() + b'\n')
        self.fs.pop('/mnt/cr/qmod_version.txt', None)
        if ver:
            self.fs['/mnt/cr/qmod_version.txt'] = bytearray(
                (ver if ver.startswith('QMOD_v') else 'QMOD_v' + ver.lstrip('v')).encode() + b'\n')
        self.aux, self.encoder = True, True

    def clone_data(self, name):
        return bytearray(('UNIT_NAME=%s\nMODEL=%s\nIP_ADDR=%s\n' % (name, self.model, self.addr)).encode())

    def qver(self):
        m = re.search(rb'QMOD_v(\S+)', self.fs.get('/mnt/cr/qmod_version.txt', b''))
        return m.group(1).decode() if m else ''

    def name(self):
        m = re.search(rb'UNIT_NAME=(.*)', self.fs.get(CLO, b'')) if self.kind == 'qmod' else None
        return m.group(1).decode().strip() if m else self.c.get('name', '')

    # ---- the ">" command set of tuners, DXL and decoders (port 23) ----
    def gt(self, line):
        if self.um and re.match(r'S\d', line):          # S-record of an app/bootloader update
            if line.startswith('S0'):
                try:
                    self.um_hdr = bytes.fromhex(line[8:-2]).decode('latin-1')
                except ValueError:
                    pass
            elif line[:2] in ('S7', 'S8', 'S9'):
                m = re.search(r'V(\d+\.\d+\w*)', self.um_hdr)
                if m:
                    setattr(self, 'app' if self.um == 1 else 'boot', m.group(1))
                self.um = 0
            return '*'
        c = line[1:] if line.startswith('>') else line
        k, v = re.sub(r'^0', '', c).partition('=')[::2]
        dv = {'1': 'bl', '2': 'kernel', '3': 'app', '4': 'lib', '': 'app'}
        if k == 'NM':
            return '<%s %s' % (c, self.name())
        if k == 'ID':
            ver = 'ICE-HE-DXL ' + self.app if self.model == 'ICE-HE-DXL' else 'V' + self.app
            return '<%s %s %s' % (c, self.c.get('id', '0012345'), ver)
        if k == 'IB':
            return '<%s=%s' % (c, self.boot)
        if k == 'U3ver fff':
            return '<0U3ver %s %s' % tuple((self.boot + '.0').split('.')[:2])
        if k == 'IP':
            return '<%s:MAC=%s IP=%s' % (c, self.mac.replace('-', ''), self.addr)
        if k == 'DN':
            return '<DN=%s' % self.c.get('devnum', '1')
        if re.match(r'DV\d?$', k) and k[2:] in dv:
            return '<%s=%s' % (k, self.dec[dv[k[2:]]])
        if k == 'LC':
            return '<LC\r\n' + ''.join(l + '\r\n' for l in self.chmap)
        if k in ('CC', 'AC', 'DC'):
            work = [] if k == 'CC' else list(self.chmap if self.work is None else self.work)
            if k == 'AC':
                if not chan_key(v):
                    return '<AC Fail: bad channel'
                work = [l for l in work if chan_key(l) != chan_key(v)] + [v]
            elif k == 'DC':
                if v.replace('.', '-') not in [chan_key(l) for l in work]:
                    return '<DC Fail: no channel ' + v
                work = [l for l in work if chan_key(l) != v.replace('.', '-')]
            self.work = work
            return '<%s OK' % k
        if k == 'WC':
            self.chmap, self.work = list(self.chmap if self.work is None else self.work), None
            return '<WC OK'
        if k == 'BU' and re.match(r'[\d.]+:\d+:.', v):
            threading.Thread(target=self.bu, args=v.split(':', 2), daemon=True).start()
            return '<BU 200 Update started'
        if k == 'UM' and v in ('1', '2'):
            self.um, self.um_hdr = int(v), ''
            return '<UM=%s OK' % v
        return '<%s Error: unknown command' % c

    def bu(self, pc, port, name):
        """Decoder pack update: fetch the file by TFTP, keep its version, announce it by UDP."""
        buf = bytearray()
        try:
            tftp(self.addr, pc, int(port), name, buf, False)
            ver = version_of(buf, name)
            seg = next((s for s, p in (('kernel', r'kernel|uimage'), ('lib', r'lib'),
                        ('bl', r'(^|[_.-])bl([_.-]|$)|boot')) if re.search(p, name, re.I)), 'app')
            self.dec[seg] = ver
            msg = '<BU 400 Update complete, version ' + ver
        except OSError as e:
            msg = '<BU 909 Update failed, %s' % e
        s = socket.socket(socket.AF_INET, socket.SOCK_DGRAM)
        s.bind((self.addr, 0))
        s.sendto(msg.encode(), (pc, 31932 if self.model in BU_31932 else 31933))
        s.close()


class Shell:
    """The QMOD Linux shell on port 27028: a small BusyBox-like root shell over Unit's files."""
    def __init__(self, u):
        self.u, self.cwd, self.err, self.rebooted = u, '/', '', False

    def e(self, msg):
        self.err += msg + '\n'
        return ''

    def path(self, p):
        return posixpath.normpath(posixpath.join(self.cwd, p)).replace('//', '/')

    def real(self, p):
        return posixpath.join(posixpath.dirname(p), self.u.links[p]) if p in self.u.links else p

    def read(self, p):
        return self.u.fs.get(self.real(self.path(p)))

    def write(self, p, data, append=False):
        p = self.path(p)
        if p == '/dev/null':
            return True
        if posixpath.dirname(p) not in self.u.dirs:
            return self.e("-sh: can't create %s: nonexistent directory" % p)
        if append and p in self.u.fs:
            self.u.fs[p] += data
        else:
            self.u.fs[p] = bytearray(data)
        return True

    def run(self, line):
        self.err = ''
        try:
            lx = shlex.shlex(line, posix=True, punctuation_chars=True)
            lx.whitespace_split = True
            toks = list(lx)
        except ValueError:
            return '-sh: syntax error: unterminated quoted string\n'
        out = ''
        for seq in split(toks, ';'):
            if seq and seq[-1] == '&':
                threading.Thread(target=self.pipeline, args=(seq[:-1],), daemon=True).start()
            elif seq:
                out += self.pipeline(seq)
        return self.err + out

    def pipeline(self, toks):
        redir = toks[-2:] if len(toks) > 2 and toks[-2] in ('>', '>>') else None
        out = ''
        for stage in split(toks[:-2] if redir else toks, '|'):
            out = self.cmd(stage, out) if stage else out
        if redir:
            self.write(redir[1], out.encode('latin-1'), redir[0] == '>>')
            out = ''
        return out

    def cmd(self, a, inp):
        name, a = a[0], a[1:]
        if name == 'nice':
            return self.cmd(a[2:] if a[:1] == ['-n'] else a, inp)
        if name in BUILTIN:
            return BUILTIN[name](self, a, inp)
        p = self.path(name) if '/' in name else next(
            (d + '/' + name for d in PATH if self.real(d + '/' + name) in self.u.fs), None)
        if not p or self.real(p) not in self.u.fs:
            return self.e('-sh: %s: not found' % name)
        return PROGRAMS.get(posixpath.basename(name), Shell.p_update)(self, name, a, inp, self.real(p))

    def files(self, a):
        """Absolute paths (files and links) matching each argument, or None where none match."""
        names = sorted(set(self.u.fs) | set(self.u.links))
        return [(x, [n for n in names if fnmatch.fnmatchcase(n, self.path(x))] or None) for x in a]

    # ---- builtins ----
    def c_cd(self, a, inp):
        p = self.path(a[0] if a else '/')
        if p not in self.u.dirs:
            return self.e("-sh: cd: can't cd to " + a[0])
        self.cwd = p
        return ''

    def c_ls(self, a, inp):
        long, out = '-l' in a, ''
        for x, hits in self.files([x for x in a if not x.startswith('-')] or ['.']):
            d = self.path(x)
            if d in self.u.dirs:
                hits = sorted({n for n in list(self.u.fs) + list(self.u.links) + list(self.u.dirs)
                               if posixpath.dirname(n) == d and n != d})
            elif not hits:
                self.e('ls: %s: No such file or directory' % x)
                continue
            for n in hits:
                shown = (posixpath.basename(n) if d in self.u.dirs else n if x.startswith('/')
                         else posixpath.relpath(n, self.cwd))
                if not long:
                    out += shown + '\n'
                elif n in self.u.dirs:
                    out += 'drwxr-xr-x    2 root     root             0 Jan  1 00:00 %s\n' % shown
                else:
                    size = len(self.u.fs.get(self.real(n), b''))
                    link = ' -> ' + self.u.links[n] if n in self.u.links else ''
                    out += '%srwxr-xr-x    1 root     root     %10d Jan  1 00:00 %s%s\n' % (
                        'l' if link else '-', size, shown, link)
        return out

    def c_cat(self, a, inp):
        out = '' if a else inp
        for x in a:
            data = self.read(x)
            out += data.decode('latin-1') if data is not None else self.e('cat: %s: No such file or directory' % x)
        return out

    def c_head(self, a, inp):
        n, names, it = 10, [], iter(a)
        for x in it:
            if re.match(r'-n?\d*$', x):
                n = int(x.lstrip('-n') or next(it, '10'))
            else:
                names.append(x)
        text = self.c_cat(names, inp)
        return ''.join(text.splitlines(True)[:n])

    def c_grep(self, a, inp):
        text = self.c_cat(a[1:], inp) if a else ''
        return ''.join(l for l in text.splitlines(True) if a and re.search(a[0], l))

    def c_echo(self, a, inp):
        text = ' '.join(x for x in a if x not in ('-e', '-n'))
        text = text.replace('\\n', '\n').replace('\\t', '\t') if '-e' in a else text
        return text + ('' if '-n' in a else '\n')

    def c_rm(self, a, inp):
        for x, hits in self.files([x for x in a if not x.startswith('-')]):
            if not hits:
                self.e("rm: can't remove '%s': No such file or directory" % x)
            for n in hits or []:
                self.u.fs.pop(n, None)
                self.u.links.pop(n, None)
        return ''

    def c_cp(self, a, inp, move=False):
        a = [x for x in a if not x.startswith('-')]
        data = self.read(a[0]) if len(a) == 2 else None
        if data is None:
            return self.e('%s: %s: No such file or directory' % ('mv' if move else 'cp', a[0] if a else ''))
        dst = self.path(a[1])
        dst = dst + '/' + posixpath.basename(a[0]) if dst in self.u.dirs else dst
        if self.write(dst, data):
            self.u.origin[dst] = self.u.origin.get(self.path(a[0]), a[0])
            if move:
                self.u.fs.pop(self.path(a[0]), None)
        return ''

    def c_mv(self, a, inp):
        return self.c_cp(a, inp, True)

    def c_chmod(self, a, inp):
        for x, hits in self.files(a[1:]):
            if not hits:
                self.e('chmod: %s: No such file or directory' % x)
        return ''

    def c_ln(self, a, inp):
        a = [x for x in a if not x.startswith('-')]
        link = self.path(a[-1])
        if link in self.u.fs or link in self.u.links:
            return self.e('ln: %s: File exists' % a[-1])
        self.u.links[link] = a[0]
        return ''

    def c_readlink(self, a, inp):
        return ''.join(self.u.links[self.path(x)] + '\n' for x in a if self.path(x) in self.u.links)

    def c_mkdir(self, a, inp):
        self.u.dirs |= {self.path(x) for x in a if not x.startswith('-')}
        return ''

    def c_du(self, a, inp):
        out = ''
        for x in a:
            data = self.read(x)
            out += '%d\t%s\n' % ((len(data) + 1023) // 1024, x) if data is not None else self.e(
                "du: %s: No such file or directory" % x)
        return out

    def c_source(self, a, inp):
        return '' if a and self.read(a[0]) is not None else self.e("-sh: .: can't open '%s'" % (a[0] if a else ''))

    def c_uname(self, a, inp):
        return (self.u.kernel if '-r' in a else 'Linux') + '\n'

    def c_mount(self, a, inp):
        return ('ubi0:%s on / type ubifs (ro,relatime)\nproc on /proc type proc (rw)\n'
                'tmpfs on /dev/shm type tmpfs (rw)\n' % self.u.root) + (
                'ubi1_0 on /mnt/aux type ubifs (rw,relatime)\n' if self.u.aux else '')

    def c_ps(self, a, inp):
        return '  PID USER       VSZ STAT COMMAND\n    1 root      1408 S    init\n' + (
            '  312 root     98304 S    /mnt/cr/cr_encoder.out\n' if self.u.encoder else '')

    def c_pidof(self, a, inp):
        return '312\n' if self.u.encoder and a == ['cr_encoder.out'] else ''

    def c_killall(self, a, inp):
        if not (self.u.encoder and a == ['cr_encoder.out']):
            return self.e('killall: %s: no process killed' % ' '.join(a))
        self.u.encoder = False
        return ''

    def c_ifconfig(self, a, inp):
        return ('eth0      Link encap:Ethernet  HWaddr %s\n          inet addr:%s  Mask:255.255.255.0\n'
                % (self.u.mac.replace('-', ':'), self.u.addr))

    def c_info(self, a, inp):
        return 'Count of MTD devices: 7\nUBI version: 1\nPresent UBI devices: ubi0, ubi1\n'

    def c_date(self, a, inp):
        return time.strftime('%a %b %d %H:%M:%S UTC %Y\n', time.gmtime())

    def c_init(self, a, inp):
        if a not in (['6'], []):
            return ''
        self.u.boot_up()
        self.u.down_until, self.rebooted = time.time() + 3, True
        return 'The system is going down NOW!\n'

    def c_flash_erase(self, a, inp):
        self.u.nand.pop((a[0], int(a[1], 16)), None)
        return 'Erasing 128 Kibyte @ %s -- 100 %% complete\n' % a[1]

    def c_nandwrite(self, a, inp):
        off = int(a[a.index('-s') + 1], 16) if '-s' in a else 0
        data = self.read(a[-1])
        if data is None:
            return self.e('nandwrite: error!: cannot open "%s"' % a[-1])
        name = self.u.origin.get(self.real(self.path(a[-1])), a[-1])
        self.u.nand[(next(x for x in a if x.startswith('/dev/mtd')), off)] = (name, version_of(data, name))
        return 'Writing data to block %d at offset 0x%x\n' % (off // 0x20000, off)

    def c_ubidetach(self, a, inp):
        self.u.aux = False
        return ''

    def c_ubiformat(self, a, inp):
        if '-f' in a and self.read(a[a.index('-f') + 1]) is None:
            return self.e('ubiformat: error!: cannot open "%s"' % a[a.index('-f') + 1])
        return 'ubiformat: formatting eraseblock 360 -- 100 % complete\n'

    def c_ubiupdatevol(self, a, inp):
        if a[0] == '-t':
            self.u.vols[a[1]] = ''
            return ''
        data = self.read(a[1])
        if data is None:
            return self.e('ubiupdatevol: error!: cannot open "%s"' % a[1])
        self.u.vols[a[0]] = version_of(data, self.u.origin.get(self.real(self.path(a[1])), a[1]))
        return ''

    def c_tftp(self, a, inp):
        opt, rest, it = {}, [], iter(a)
        for x in it:
            if x in ('-l', '-r', '-b'):
                opt[x] = next(it, '')
            elif x in ('-g', '-p'):
                opt[x] = True
            else:
                rest.append(x)
        rem = opt.get('-r') or opt.get('-l')
        if not rest or not rem or ('-g' in opt) == ('-p' in opt):
            return self.e('BusyBox tftp usage: tftp [-g|-p] [-l FILE] [-r FILE] HOST [PORT]')
        p = self.path(opt.get('-l') or posixpath.basename(rem))
        buf = bytearray() if '-g' in opt else self.read(p)
        if buf is None:
            return self.e("tftp: can't open '%s': No such file or directory" % posixpath.basename(p))
        if '-g' in opt:
            if not self.write(p, b''):
                return ''
            self.u.fs[p], self.u.origin[p] = buf, rem
        try:
            tftp(self.u.addr, rest[0], int(rest[1]) if len(rest) > 1 else 69, rem, buf, '-p' in opt)
        except OSError as e:
            if '-g' in opt:
                self.u.fs.pop(p, None)
            return self.e('tftp: %s' % e)
        return ''

    # ---- programs (files on the unit) ----
    def p_printenv(self, name, a, inp, p):
        env = self.u.env
        if name.endswith('fw_setenv'):
            if a:
                env[a[0]] = ' '.join(a[1:])
                if not env[a[0]]:
                    del env[a[0]]
            return ''
        return ''.join('%s=%s\n' % (k, env[k]) if k in env else self.e('## Error: "%s" not defined' % k)
                       for k in a or sorted(env))

    def p_functest(self, name, a, inp, p):
        u = self.u
        fpga = re.match(r'(\w+)_MATRIX_(.+)\.dat$', u.nand.get(('/dev/mtd6', 0), ('', ''))[0])
        out = {'0': 'MAC addr: %s\nBottom Bd Rev: 03\nEncoder rev: %s.00\n' % (
                   u.mac.replace('-', ':'), u.env.get('HW_REV', 'E1')[:2]),
               '1': 'VGA EDID version: %s\n' % u.edid, '3': 'LCD/Keyboard version: %s\n' % u.lcd,
               '5': 'Audio FPGA version: %s\n' % ('%s %s2' % (fpga.group(2), fpga.group(1)) if fpga else 'none')}
        return out.get(a[-1] if a else '', 'functest %s: pass\n' % ' '.join(a))

    def p_tool(self, name, a, inp, p):
        return 'cpu: 23% idle: 77%\n' if 'cpu_stats' in name else ''

    def p_clone(self, name, a, inp, p):
        """clone.out -c FILE writes the unit's settings to FILE as a clone file; clone.out -w FILE
        makes FILE the unit's custom reset data, with -n keeping the unit's own IP_ADDR."""
        data = self.read(a[1]) if len(a) > 1 and a[0] == '-w' else None
        if len(a) > 1 and a[0] == '-c':
            self.write(a[1], self.u.clone_data(self.u.name()))
        elif data is None:
            return self.e("clone.out: can't open '%s'" % ' '.join(a[1:2]))
        else:
            self.u.fs[CLO] = bytearray(re.sub(rb'IP_ADDR=.*', b'IP_ADDR=' + self.u.addr.encode(), bytes(data))
                                       if '-n' in a else data)
        return ''

    def p_update(self, name, a, inp, p):
        """A fetched updater: vga_edid.out writes the VGA EDID, any other the LCD/keyboard firmware."""
        ver = version_of(self.u.fs[p], self.u.origin.get(p, p))
        if 'edid' in p:
            self.u.edid = ver
            return 'VGA EDID %s written and verified: success\n' % ver
        self.u.lcd = ver
        return 'LCD and keyboard firmware %s updated\n' % ver


def split(toks, sep):
    parts = [[]]
    for t in toks:
        parts.append([]) if t == sep else parts[-1].append(t)
    return parts


BUILTIN = {'cd': Shell.c_cd, 'ls': Shell.c_ls, 'cat': Shell.c_cat, 'head': Shell.c_head, 'grep': Shell.c_grep,
           'echo': Shell.c_echo, 'rm': Shell.c_rm, 'cp': Shell.c_cp, 'mv': Shell.c_mv, 'chmod': Shell.c_chmod,
           'ln': Shell.c_ln, 'readlink': Shell.c_readlink, 'mkdir': Shell.c_mkdir, 'du': Shell.c_du,
           '.': Shell.c_source, 'source': Shell.c_source, 'uname': Shell.c_uname, 'mount': Shell.c_mount,
           'ps': Shell.c_ps, 'pidof': Shell.c_pidof, 'killall': Shell.c_killall, 'ifconfig': Shell.c_ifconfig,
           'mtdinfo': Shell.c_info, 'ubinfo': Shell.c_info, 'date': Shell.c_date, 'init': Shell.c_init,
           'reboot': Shell.c_init, 'sync': lambda s, a, i: '', 'pwd': lambda s, a, i: s.cwd + '\n',
           'flash_erase': Shell.c_flash_erase, 'nandwrite': Shell.c_nandwrite, 'ubidetach': Shell.c_ubidetach,
           'ubiformat': Shell.c_ubiformat, 'ubiupdatevol': Shell.c_ubiupdatevol, 'tftp': Shell.c_tftp}
PROGRAMS = {'fw_printenv': Shell.p_printenv, 'fw_setenv': Shell.p_printenv, 'functest.out': Shell.p_functest,
            'clone.out': Shell.p_clone, 'WrSPI.out': Shell.p_tool, 'cpu_stats_4.out': Shell.p_tool, 'cr_encoder.out': Shell.p_tool}


def lines(conn):
    """Command lines from a client: telnet IAC sequences dropped, any line ending, no empty lines."""
    buf = b''
    while True:
        data = conn.recv(4096)
        if not data:
            return
        parts = re.split(rb'\r\n|\r|\n', buf + re.sub(rb'\xff[\xfb-\xfe][\s\S]|\xff[\xf0-\xfa]', b'', data))
        buf = parts.pop()
        yield from (l.decode('latin-1').strip() for l in parts if l.strip())


def send(conn, text):
    conn.sendall(re.sub(r'\r?\n', '\r\n', text).encode('latin-1'))


def gt_session(u, conn):
    for line in lines(conn):
        send(conn, u.gt(line) + '\n')


def qmod_session(u, conn):
    send(conn, 'Welcome to QMOD\n')
    for line in lines(conn):
        c = line.lower()
        send(conn, '<id QMOD %s Model %s\n' % (u.qver(), u.model) if c == '>id' else
             '< %s\n' % u.name() if c == '>nm?' else
             '< MAC Addr - %s\n' % u.mac.replace('-', ':') if c == '>ma?' else '< Error: unknown command\n')


def shell_session(u, conn):
    sh = Shell(u)
    send(conn, '\n/# ')
    for line in lines(conn):
        out = sh.run(line)
        send(conn, '%s\n%s%s# ' % (line, out, sh.cwd))
        if sh.rebooted:
            time.sleep(0.5)
            return


def dx_session(u, conn):
    send(conn, 'Welcome to SignStream Server\n')
    for line in lines(conn):
        send(conn, 'OK [%s [%s [%s\n' % (u.name(), u.c.get('id', '0012345'), u.app) if line == ']serverinfo'
             else 'Unable to process %s\n' % line)


def dx_discovery(dxs):
    """DX discovery: answer '#SignStream Server Request#' after 0.3 s, from each DX's own address."""
    s = socket.socket(socket.AF_INET, socket.SOCK_DGRAM)
    s.setsockopt(socket.SOL_SOCKET, socket.SO_REUSEADDR, 1)
    s.bind(('', 2728))
    while True:
        data, src = s.recvfrom(2048)
        if data.strip() == b'#SignStream Server Request#':
            for u in dxs:
                threading.Timer(0.3, dx_reply, (u, src)).start()


def dx_reply(u, src):
    s = socket.socket(socket.AF_INET, socket.SOCK_DGRAM)
    s.bind((u.addr, 0))
    s.sendto(b'#SignStream Server#', src)
    s.close()


def serve(fn, u, conn):
    try:
        fn(u, conn)
    except OSError:
        pass
    finally:
        conn.close()


def listen(u, port, fn):
    s = socket.socket()
    s.setsockopt(socket.SOL_SOCKET, socket.SO_REUSEADDR, 1)
    s.bind((u.addr, port))
    s.listen(8)

    def loop():
        while True:
            conn, _ = s.accept()
            if time.time() < u.down_until:      # rebooting
                conn.close()
            else:
                threading.Thread(target=serve, args=(fn, u, conn), daemon=True).start()
    threading.Thread(target=loop, daemon=True).start()


def main():
    cfg = configparser.ConfigParser(interpolation=None)
    cfg.read(sys.argv[1])
    units = [Unit(cfg[s]) for s in cfg.sections()]
    for u in units:
        ports = {'dx': {2728: dx_session}, 'gt': {23: gt_session},
                 'qmod': {27028: shell_session} if u.c.get('backdoor') == 'yes'
                 else {23: qmod_session, 27028: shell_session}}
        for port, fn in ports[u.kind].items():
            listen(u, port, fn)
    dxs = [u for u in units if u.kind == 'dx' and not u.addr.startswith('127.')]
    if dxs:
        threading.Thread(target=dx_discovery, args=(dxs,), daemon=True).start()
    print('units: %d listening' % len(units), flush=True)
    threading.Event().wait()


if __name__ == '__main__':
    main()
