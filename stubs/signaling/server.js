// Stand-in for the signaling server: signs every member in without a password check, masks room
// names into room ids, keeps the rooms' members and passes commands on between members.
const crypto = require('crypto');
const fs = require('fs');
const https = require('https');
const path = require('path');
const { Server } = require('socket.io');

const server = https.createServer({
  cert: fs.readFileSync(path.join(__dirname, 'cert.pem')),
  key: fs.readFileSync(path.join(__dirname, 'key.pem')),
});
// A frame reply carries its bytes as a JSON array of numbers
const io = new Server(server, { maxHttpBufferSize: 1e8 });

const roomId = (name) => 'room_' + crypto.createHash('sha256').update(String(name)).digest('hex').slice(0, 16);

function members(room) {
  const result = {};
  for (const id of io.sockets.adapter.rooms.get(room) || []) result[id] = io.sockets.sockets.get(id).data.member;
  return { members: result };
}

io.on('connection', (socket) => {
  const query = socket.handshake.query;
  const member = { id: socket.id, mode: query.mode || '', name: query.name || query.username || '', location: query.location || '' };
  socket.data = { member, authId: crypto.randomUUID() };
  console.log('connected', member);
  socket.emit('on_connection', { auth_id: socket.data.authId });

  // Commands go to the member whose id is "to"; a request's reply comes back as it came
  function pass(event, data, ack) {
    const target = data && data.type === 'command' && io.sockets.sockets.get(data.to);
    if (!target) return ack?.({ error: 'not_found', name: String(data?.to) });
    const command = { ...data, from: socket.id };
    if (!ack) return target.emit(event, command);
    target.timeout(5000).emit(event, command, (err, ...reply) => ack(...(err ? [{ error: 'timeout', name: data.to }] : reply)));
  }

  socket.on('request', (data, ack) => {
    if (data?.service !== 'auth_room_name_mask') return pass('request', data, ack);
    if (data.from === socket.data.authId) ack?.(null, { room_id: roomId(data.data?.room_name) });
    else ack?.({ error: 'unauthorized', name: String(data.from) });
  });

  socket.on('message', (data) => pass('message', data));

  socket.on('join', (room, ack) => {
    socket.join(room);
    socket.to(room).emit('on_join', room, member);
    ack?.(null, members(room));
  });

  socket.on('room_members_get', (room, ack) => ack?.(null, members(room)));

  socket.on('disconnecting', () => {
    for (const room of socket.rooms) if (room !== socket.id) socket.to(room).emit('on_leave', room, member);
    console.log('disconnected', member);
  });
});

const port = process.env.PORT || 3443;
server.listen(port, 'localhost', () => console.log(`signaling stand-in on https://localhost:${port}`));
