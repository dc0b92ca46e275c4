// Stand-in for Amazon S3 (the service cannot be had here): s3rver, a small S3-compatible server,
// on 127.0.0.1 at a free port, keeping its buckets in a local folder.
//   node start.js <folder> <bucket>...
// The buckets are created at start (s3rver's configureBuckets). When it listens it prints one
// line, its endpoint URL (http://127.0.0.1:<port>), for AWS_ENDPOINT_URL_S3. Stop it with SIGTERM.
'use strict';
const S3rver = require('s3rver');

const [directory, ...buckets] = process.argv.slice(2);
if (!directory || buckets.length === 0) {
  console.error('usage: node start.js <folder> <bucket>...');
  process.exit(2);
}

const server = new S3rver({
  address: '127.0.0.1',
  port: 0,
  directory,
  silent: true,
  configureBuckets: buckets.map(name => ({ name })),
});

// The AWS SDKs send an object's body in aws-chunked framing ("<hex size>;chunk-signature=...",
// then trailers such as a checksum) when it is signed in chunks (x-amz-content-sha256
// STREAMING-...). S3 stores the decoded bytes; s3rver 3.7.1 would store the framing, so the body
// is decoded before the store writes it.
function decodeAwsChunked(body) {
  const parts = [];
  for (let at = 0; ;) {
    const lineEnd = body.indexOf('\r\n', at);
    const size = parseInt(body.toString('latin1', at, lineEnd).split(';')[0], 16);
    if (!(size > 0)) return Buffer.concat(parts); // the last chunk: only trailers follow
    parts.push(body.subarray(lineEnd + 2, lineEnd + 2 + size));
    at = lineEnd + 2 + size + 2;
  }
}

const putObject = server.store.putObject.bind(server.store);
server.store.putObject = async object => {
  const headers = (object.content && object.content.headers) || {};
  if (String(headers['x-amz-content-sha256']).startsWith('STREAMING-')) {
    const received = [];
    for await (const chunk of object.content) received.push(chunk);
    object.content = decodeAwsChunked(Buffer.concat(received));
    const encodings = String(object.metadata['content-encoding'] || '')
      .split(',').map(e => e.trim()).filter(e => e && e !== 'aws-chunked');
    if (encodings.length) object.metadata['content-encoding'] = encodings.join(',');
    else delete object.metadata['content-encoding'];
  }
  return putObject(object);
};

server.run().then(
  ({ address, port }) => console.log(`http://${address}:${port}`),
  error => {
    console.error(error);
    process.exit(1);
  },
);

for (const signal of ['SIGTERM', 'SIGINT']) {
  process.on(signal, () => server.close().then(() => process.exit(0)));
}
