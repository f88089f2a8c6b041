#!/usr/bin/env python3
"""Stand-in for the mail server smtp.gmail.com:587, which can't be reached from these machines: SMTP on
127.0.0.1:587 with STARTTLS (the certificate that .ci/setup makes in /etc/contact-smtp) and AUTH LOGIN
or PLAIN for the one account given at its start. Each message it takes is kept as a file in FOLDER.
Usage: smtp.py USER PASSWORD FOLDER"""
import base64, os, socketserver, ssl, sys, time

USER, PASSWORD, FOLDER = sys.argv[1:4]
TLS = ssl.SSLContext(ssl.PROTOCOL_TLS_SERVER)
TLS.minimum_version = ssl.TLSVersion.TLSv1  # Mono's SmtpClient speaks TLS 1.0
TLS.set_ciphers('DEFAULT:@SECLEVEL=0')
TLS.load_cert_chain('/etc/contact-smtp/cert.pem', '/etc/contact-smtp/key.pem')


def b64(text):
    return base64.b64decode(text).decode('utf-8', 'replace')


class Session(socketserver.StreamRequestHandler):
    def say(self, reply):
        self.wfile.write(reply.encode() + b'\r\n')
        self.wfile.flush()

    def read(self):
        line = self.rfile.readline()
        if not line:
            raise EOFError
        return line.decode('utf-8', 'replace').rstrip('\r\n')

    def handle(self):
        secure = signed_in = False
        recipients = []
        self.say('220 smtp.gmail.com ESMTP stand-in')
        try:
            while True:
                line = self.read()
                verb, _, rest = line.partition(' ')
                verb = verb.upper()
                if verb in ('EHLO', 'HELO'):
                    self.say('250-smtp.gmail.com\r\n250 ' + ('AUTH LOGIN PLAIN' if secure else 'STARTTLS'))
                elif verb == 'STARTTLS' and not secure:
                    self.say('220 2.0.0 Ready to start TLS')
                    self.connection = TLS.wrap_socket(self.connection, server_side=True)
                    self.rfile, self.wfile = self.connection.makefile('rb'), self.connection.makefile('wb')
                    secure = True
                elif verb == 'AUTH' and secure:
                    kind, _, given = rest.partition(' ')
                    if kind.upper() == 'PLAIN':
                        _, user, password = b64(given or (self.say('334 ') or self.read())).split('\0')
                    else:
                        self.say('334 VXNlcm5hbWU6')
                        user = b64(self.read())
                        self.say('334 UGFzc3dvcmQ6')
                        password = b64(self.read())
                    signed_in = (user, password) == (USER, PASSWORD)
                    self.say('235 2.7.0 Accepted' if signed_in else '535 5.7.8 Username and Password not accepted.')
                elif verb in ('MAIL', 'RCPT', 'DATA') and not signed_in:
                    self.say('530 5.7.0 Authentication Required.')
                elif verb == 'MAIL':
                    recipients = []
                    self.say('250 2.1.0 OK')
                elif verb == 'RCPT':
                    recipients.append(rest.split(':', 1)[1].strip(' <>'))
                    self.say('250 2.1.5 OK')
                elif verb == 'DATA' and recipients:
                    self.say('354 Go ahead')
                    lines = []
                    while (line := self.read()) != '.':
                        lines.append(line[1:] if line.startswith('.') else line)
                    with open(os.path.join(FOLDER, '%d.eml' % time.time_ns()), 'w') as f:
                        f.write('X-Recipients: %s\n%s\n' % (', '.join(recipients), '\n'.join(lines)))
                    self.say('250 2.0.0 OK')
                elif verb in ('RSET', 'NOOP'):
                    self.say('250 2.0.0 OK')
                elif verb == 'QUIT':
                    self.say('221 2.0.0 closing connection')
                    return
                else:
                    self.say('502 5.5.1 Unrecognized command.')
        except (EOFError, ConnectionError, ssl.SSLError):
            pass


if __name__ == '__main__':
    socketserver.ThreadingTCPServer.allow_reuse_address = True
    socketserver.ThreadingTCPServer.daemon_threads = True
    with socketserver.ThreadingTCPServer(('127.0.0.1', 587), Session) as server:
        server.serve_forever()
