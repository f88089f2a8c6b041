#!/usr/bin/env python3
"""Stand-in for Microsoft SQL Server, which can't be had on these machines: a small TDS server on
127.0.0.1 that hands what Contact sends on to SQLite. Each database is a SQLite file: master in the
data folder, and each attached one where sp_attach_db found it (kept in attached.json there).
Usage: sqlserver.py PORT USER PASSWORD DATA_FOLDER"""
import json, os, re, socketserver, sqlite3, struct, sys

PORT, USER, PASSWORD, DATA = int(sys.argv[1]), sys.argv[2], sys.argv[3], sys.argv[4]
REGISTRY = os.path.join(DATA, 'attached.json')
COLLATION = bytes.fromhex('0904d00034')  # SQL_Latin1_General_CP1_CI_AS
PACKET = 4096


class SqlError(Exception):
    def __init__(self, number, message, severity=16):
        super().__init__(message)
        self.number, self.severity = number, severity


def b_varchar(s):
    return bytes([len(s)]) + s.encode('utf-16-le')


def token(kind, body):
    return struct.pack('<BH', kind, len(body)) + body


def done(status=0, count=0):
    return struct.pack('<BHHQ', 0xFD, status, 0xC1, count)


def error(number, message, severity):
    text = message.encode('utf-16-le')
    return token(0xAA, struct.pack('<iBBH', number, 1, severity, len(message)) + text
                 + b_varchar('sqlserver.py') + b_varchar('') + struct.pack('<i', 1))


def use_db(new, old):
    return token(0xE3, b'\x01' + b_varchar(new) + b_varchar(old))


def attached():
    try:
        with open(REGISTRY) as f:
            return json.load(f)
    except FileNotFoundError:
        return {}


def find(name):
    for known in attached():
        if known.lower() == name.lower():
            return known
    return None


def dbfile(name):
    if name.lower() == 'master':
        return os.path.join(DATA, 'master.sqlite')
    if find(name) is None:
        raise SqlError(911, "Database '%s' does not exist. Make sure that the name is entered correctly." % name)
    return attached()[find(name)]


def windows_path(p):
    return p.replace('\\', '/').rstrip(' ')


def copy(source, target):
    if not os.path.isfile(source):
        raise SqlError(3201, "Cannot open backup device '%s'. Operating system error 2." % source)
    a, b = sqlite3.connect(source), sqlite3.connect(target)
    try:
        a.backup(b)
    finally:
        a.close()
        b.close()


def prelogin():
    options = [(0, bytes([16, 0, 7, 208, 0, 0])), (1, b'\x02'), (2, b'\x00'), (3, b''), (4, b'\x00')]
    head, data = b'', b''
    for kind, value in options:
        head += struct.pack('>BHH', kind, len(options) * 5 + 1 + len(data), len(value))
        data += value
    return head + b'\xff' + data


def rows(cursor):
    names = [d[0] for d in cursor.description]
    found = cursor.fetchall()
    numbers = [all(type(r[i]) in (int, type(None)) for r in found) and any(r[i] is not None for r in found) for i in range(len(names))]
    out = struct.pack('<BH', 0x81, len(names))
    for name, number in zip(names, numbers):
        out += struct.pack('<IH', 0, 1) + (b'\x26\x08' if number else b'\xe7' + struct.pack('<H', 8000) + COLLATION) + b_varchar(name)
    for r in found:
        out += b'\xd1'
        for value, number in zip(r, numbers):
            if value is None:
                out += b'\x00' if number else b'\xff\xff'
            else:
                data = struct.pack('<q', value) if number else str(value).encode('utf-16-le')
                out += bytes([8]) if number else struct.pack('<H', len(data))
                out += data
    return out, len(found)


def rpc(data):
    """sp_executesql as SqlClient calls it: the statement, the declarations, then the NVARCHAR values."""
    i = struct.unpack_from('<I', data)[0]
    if struct.unpack_from('<HH', data, i) != (0xFFFF, 10):
        raise SqlError(2812, 'Only sp_executesql is served here.')
    i += 6
    values, params = [], {}
    while i < len(data):
        name = data[i + 1:i + 1 + 2 * data[i]].decode('utf-16-le')
        i += 2 + 2 * data[i]
        if data[i] != 0xE7 or struct.unpack_from('<H', data, i + 1)[0] == 0xFFFF:
            raise SqlError(8016, 'Only NVARCHAR parameters up to 4000 characters are served here.')
        size = struct.unpack_from('<H', data, i + 8)[0]
        value = None if size == 0xFFFF else data[i + 10:i + 10 + size].decode('utf-16-le')
        i += 10 + (0 if size == 0xFFFF else size)
        values.append(value)
        params[name.lstrip('@').lower()] = value
    return values[0], params


class Session(socketserver.StreamRequestHandler):
    def send(self, payload):
        size = PACKET - 8
        chunks = [payload[i:i + size] for i in range(0, len(payload), size)] or [b'']
        for n, chunk in enumerate(chunks):
            last = n == len(chunks) - 1
            self.wfile.write(struct.pack('>BBHHBB', 4, 1 if last else 0, len(chunk) + 8, 0, (n + 1) % 256, 0) + chunk)
        self.wfile.flush()

    def receive(self):
        data, first = b'', None
        while True:
            head = self.rfile.read(8)
            if len(head) < 8:
                return None, 0, b''
            kind, status, length = struct.unpack('>BBH', head[:4])
            data += self.rfile.read(length - 8)
            first = status if first is None else first
            if status & 1:
                return kind, first, data

    def handle(self):
        while True:
            kind, status, data = self.receive()
            if kind is None:
                return
            if kind == 0x12:
                self.send(prelogin())
            elif kind == 0x10:
                if not self.login(data):
                    return
            elif kind == 6:
                self.send(done(0x20))
            else:
                if status & 0x08:  # reset connection: back to the login database
                    self.db = self.login_db
                try:
                    if kind == 3:
                        sql, params = rpc(data)
                    else:
                        sql, params = data[struct.unpack_from('<I', data)[0]:].decode('utf-16-le'), {}
                    self.send(self.batch(sql, params))
                except SqlError as e:
                    self.send(error(e.number, str(e), e.severity) + done(2))

    def login(self, p):
        def field(at):
            offset, length = struct.unpack_from('<HH', p, at)
            return p[offset:offset + 2 * length]
        user = field(40).decode('utf-16-le')
        password = bytes((((b ^ 0xA5) << 4) & 0xF0) | ((b ^ 0xA5) >> 4) for b in field(44)).decode('utf-16-le')
        db = field(68).decode('utf-16-le') or 'master'
        if (user, password) != (USER, PASSWORD):
            self.send(error(18456, "Login failed for user '%s'." % user, 14) + done(2))
            return False
        if db.lower() != 'master' and find(db) is None:
            self.send(error(4060, 'Cannot open database "%s" requested by the login. The login failed.' % db, 11) + done(2))
            return False
        self.db = self.login_db = db
        ack = b'\x01' + bytes.fromhex('74000004') + b_varchar('Microsoft SQL Server') + bytes([16, 0, 7, 208])
        self.send(use_db(db, 'master') + token(0xE3, b'\x07\x05' + COLLATION + b'\x00')
                  + token(0xE3, b'\x04' + b_varchar(str(PACKET)) + b_varchar(str(PACKET))) + token(0xAD, ack) + done())
        return True

    def batch(self, sql, params):
        parts = re.findall(r"(?:'(?:[^']|'')*'|[^;'])+", sql)
        statements = [s.strip() for part in parts for s in re.split(r'\s+(?=DBCC\b)', part, flags=re.I) if s.strip()]
        out = b''
        try:
            for n, statement in enumerate(statements):
                tokens, count = self.statement(statement, params)
                out += tokens + done((0 if n == len(statements) - 1 else 1) | 0x10, count)
        except (sqlite3.Error, OSError, KeyError) as e:
            raise SqlError(50000, str(e))
        return out or done()

    def statement(self, s, params):
        def value(word):
            return params[word[1:].lower()] if word.startswith('@') else word.lstrip('Nn')[1:-1].replace("''", "'")
        word = r"(N?'(?:[^']|'')*'|@\w+)"
        m = re.match(r'USE\s+\[?(\w+)\]?$', s, re.I)
        if m:
            dbfile(m[1])
            old, self.db = self.db, m[1]
            return use_db(self.db, old), 0
        m = re.match(r'EXEC\s+sp_attach_db\s+@dbname\s*=\s*%s\s*,\s*@filename1\s*=\s*%s\s*,\s*@filename2\s*=\s*%s$' % (word, word, word), s, re.I)
        if m:
            name, mdf, ldf = value(m[1]), windows_path(value(m[2])), windows_path(value(m[3]))
            if name.lower() == 'master' or find(name) is not None:
                raise SqlError(1801, "Database '%s' already exists. Choose a different database name." % name)
            for f in (mdf, ldf):
                if not os.path.isfile(f):
                    raise SqlError(5120, 'Unable to open the physical file "%s". Operating system error 2.' % f)
            registry = attached()
            registry[name] = os.path.abspath(mdf)
            with open(REGISTRY, 'w') as f:
                json.dump(registry, f)
            return b'', 0
        m = re.match(r'(BACKUP|RESTORE)\s+DATABASE\s+\[([^\]]*)\]\s+(?:TO|FROM)\s+DISK\s*=\s*' + word, s, re.I)
        if m:
            db, device = dbfile(m[2]), windows_path(value(m[3]))
            copy(*((db, device) if m[1].upper() == 'BACKUP' else (device, db)))
            return b'', 0
        m = re.match(r'DBCC\s+CHECKIDENT\s*\(\s*\[?(\w+)\]?\s*,\s*RESEED\s*,\s*(-?\d+)\s*\)$', s, re.I)
        if m:
            s, params = 'UPDATE sqlite_sequence SET seq = :seed WHERE name = :table', {'seed': int(m[2]), 'table': m[1]}
        con = sqlite3.connect(dbfile(self.db))
        try:
            if re.search(r'\bsys\.databases\b', s, re.I):
                con.execute('CREATE TEMP TABLE sys_databases (name TEXT)')
                con.executemany('INSERT INTO sys_databases VALUES (?)', [('master',)] + [(k,) for k in attached()])
                s = re.sub(r'\bsys\.databases\b', 'sys_databases', s, flags=re.I)
            cursor = con.execute(re.sub(r"\bN'", "'", s), params)
            result = rows(cursor) if cursor.description else (b'', max(cursor.rowcount, 0))
            con.commit()
            return result
        finally:
            con.close()


if __name__ == '__main__':
    os.makedirs(DATA, exist_ok=True)
    sqlite3.connect(dbfile('master')).close()
    socketserver.ThreadingTCPServer.allow_reuse_address = True
    socketserver.ThreadingTCPServer.daemon_threads = True
    with socketserver.ThreadingTCPServer(('127.0.0.1', PORT), Session) as server:
        server.serve_forever()
