#!/usr/bin/env bash
# Local mail servers for the programs and their tests, run as root:
#   SMTP with STARTTLS and AUTH on 127.0.0.1:587 (Debian's python3-aiosmtpd), each message
#   delivered into the Maildir $MAIL_DIR/smtp;
#   Dovecot on 127.0.0.1: IMAP 143 and 993, POP3 110 and 995, users alice, bob, carol, dave
#   and erin with the password "secret", their Maildirs in $MAIL_DIR/users.
# Usage: scripts/mail-servers.sh [start|stop]. Starting twice leaves the running servers alone.
set -eu
MAIL_DIR=${MAIL_DIR:-/var/tmp/backend-mail}
CONF=$MAIL_DIR/dovecot/dovecot.conf

stop() {
    [ -f "$MAIL_DIR/smtp.pid" ] && kill "$(cat "$MAIL_DIR/smtp.pid")" 2>/dev/null || true
    rm -f "$MAIL_DIR/smtp.pid"
    [ -f "$CONF" ] && doveadm -c "$CONF" stop 2>/dev/null || true
}

if [ "${1:-start}" = stop ]; then stop; exit 0; fi

mkdir -p "$MAIL_DIR/dovecot" "$MAIL_DIR/users" "$MAIL_DIR/smtp/new" "$MAIL_DIR/smtp/cur" "$MAIL_DIR/smtp/tmp"
chown nobody:nogroup "$MAIL_DIR/users"

# One self-signed RSA certificate for every server; Debian's hook hands it on to Mono's store.
if [ ! -f "$MAIL_DIR/cert.pem" ]; then
    openssl req -x509 -newkey rsa:2048 -nodes -days 3650 -subj "/CN=localhost" \
        -addext "subjectAltName=DNS:localhost,DNS:smtp.gmail.com,DNS:smtp.domain.com,IP:127.0.0.1" \
        -keyout "$MAIL_DIR/key.pem" -out "$MAIL_DIR/cert.pem" 2>/dev/null
    cp "$MAIL_DIR/cert.pem" /usr/local/share/ca-certificates/backend-mail.crt
    update-ca-certificates >/dev/null 2>&1
fi

# The code names these hosts; they are served here.
grep -q "smtp.gmail.com smtp.domain.com" /etc/hosts || echo "127.0.0.1 smtp.gmail.com smtp.domain.com" >> /etc/hosts

if ! { [ -f "$MAIL_DIR/smtp.pid" ] && kill -0 "$(cat "$MAIL_DIR/smtp.pid")" 2>/dev/null; }; then
    MAIL_DIR=$MAIL_DIR nohup /usr/bin/python3 -W ignore - > "$MAIL_DIR/smtp.log" 2>&1 <<'PY' &
import os, ssl, time
from aiosmtpd.controller import Controller
from aiosmtpd.handlers import Mailbox
from aiosmtpd.smtp import AuthResult

d = os.environ["MAIL_DIR"]
ctx = ssl.SSLContext(ssl.PROTOCOL_TLS_SERVER)
ctx.minimum_version = ssl.TLSVersion.TLSv1
ctx.set_ciphers("DEFAULT@SECLEVEL=0")
ctx.load_cert_chain(d + "/cert.pem", d + "/key.pem")

def login(server, session, envelope, mechanism, auth_data):
    return AuthResult(success=bool(auth_data.login and auth_data.password))

# Messages over 5 MiB are refused with 552, as a real server refuses an oversized mail.
Controller(Mailbox(d + "/smtp"), hostname="127.0.0.1", port=587, tls_context=ctx,
           require_starttls=False, authenticator=login, auth_require_tls=True,
           data_size_limit=5 * 1024 * 1024).start()
while True:
    time.sleep(3600)
PY
    echo $! > "$MAIL_DIR/smtp.pid"
fi

for u in alice bob carol dave erin; do echo "$u:{PLAIN}secret"; done > "$MAIL_DIR/dovecot/passwd"
cat > "$CONF" <<CONF
base_dir = $MAIL_DIR/dovecot/run
state_dir = $MAIL_DIR/dovecot/state
log_path = $MAIL_DIR/dovecot/dovecot.log
protocols = imap pop3
listen = 127.0.0.1
ssl = yes
ssl_cert = <$MAIL_DIR/cert.pem
ssl_key = <$MAIL_DIR/key.pem
ssl_min_protocol = TLSv1
ssl_cipher_list = DEFAULT@SECLEVEL=0
disable_plaintext_auth = no
auth_mechanisms = plain login
mail_location = maildir:$MAIL_DIR/users/%u
pop3_uidl_format = %08Xu%08Xv
passdb {
  driver = passwd-file
  args = $MAIL_DIR/dovecot/passwd
}
userdb {
  driver = static
  args = uid=nobody gid=nogroup home=$MAIL_DIR/users/%u
}
CONF
pid=$MAIL_DIR/dovecot/run/master.pid
{ [ -f "$pid" ] && kill -0 "$(cat "$pid")" 2>/dev/null; } || dovecot -c "$CONF"

for port in 587 143 993 110 995; do
    for _ in $(seq 50); do
        (exec 3<>/dev/tcp/127.0.0.1/$port) 2>/dev/null && break
        sleep 0.2
    done
done
echo "mail servers running: SMTP 127.0.0.1:587, IMAP 143/993, POP3 110/995 ($MAIL_DIR)"
