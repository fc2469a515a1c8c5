// Stand-in for the Microsoft identity platform's token endpoint and the Office 365 SMTP server.
// Started by stubs/run: node office365.js KEY_FILE CERT_FILE.
const crypto = require('crypto');
const fs = require('fs');
const https = require('https');
const path = require('path');
const { SMTPServer } = require('smtp-server');

const env = process.env;
const tls = { key: fs.readFileSync(process.argv[2]), cert: fs.readFileSync(process.argv[3]) };
const tokens = new Set();

https.createServer(tls, (req, res) => {
  let body = '';
  req.on('data', chunk => (body += chunk));
  req.on('end', () => {
    const form = new URLSearchParams(body);
    let reply = { error: 'invalid_client' };
    if (req.method === 'POST' && req.url.split('?')[0] === `/${env.MAILOAUTH2_TenantId}/oauth2/v2.0/token` &&
        form.get('client_id') === env.MAILOAUTH2_AppId && form.get('client_secret') === env.MAILOAUTH2_AppSecret) {
      reply = { token_type: 'Bearer', expires_in: 3600, access_token: crypto.randomBytes(24).toString('hex') };
      tokens.add(reply.access_token);
    }
    res.writeHead(reply.error ? 401 : 200, { 'Content-Type': 'application/json' });
    res.end(JSON.stringify(reply));
  });
}).listen(new URL(env.MAILOAUTH2_Instance).port, '127.0.0.1');

new SMTPServer({
  ...tls,
  authMethods: ['XOAUTH2'],
  onAuth(auth, session, callback) {
    if (tokens.has(auth.accessToken)) return callback(null, { user: auth.username });
    callback(null, { data: { status: '401', schemes: 'bearer' } });
  },
  onMailFrom(address, session, callback) {
    if (address.address === session.user) return callback();
    callback(new Error('MAIL FROM is not the signed-in user'));
  },
  onData(stream, session, callback) {
    const file = path.join(env.MAILBOX, `${Date.now()}-${crypto.randomUUID()}.eml`);
    stream.pipe(fs.createWriteStream(file, { flags: 'wx' })).on('finish', () => {
      console.log(`office365 stand-in: message from ${session.user} saved to ${file}`);
      callback();
    });
  },
}).listen(env.MAILOAUTH2_SmtpPort, '127.0.0.1');
