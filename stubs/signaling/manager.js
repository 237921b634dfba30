// Stand-in for a stream manager: joins a room through the signaling server as the program does and
// answers the commands addressed to it from the channels, devices and properties it keeps.
// Usage: node manager.js ROOM _VT_MNG_PBL_|_VT_MNG_RCV_ [LOCATION] [CHANNEL...]
const fs = require('fs');
const path = require('path');
const { io } = require('socket.io-client');

const [room, name, location = 'Studio', ...channelNames] = process.argv.slice(2);
if (!room || !['_VT_MNG_PBL_', '_VT_MNG_RCV_'].includes(name)) {
  console.error('usage: node manager.js ROOM _VT_MNG_PBL_|_VT_MNG_RCV_ [LOCATION] [CHANNEL...]');
  process.exit(1);
}
const receiver = name === '_VT_MNG_RCV_';

const props = { name, location };
let webGuestSettings = {};
const devices = receiver ? [{ type: 'SDI', name: 'Output 1' }, { type: 'SDI', name: 'Output 2' }, { type: 'HDMI', name: 'Monitor' }] : [];
const channels = (channelNames.length ? channelNames : [`${location} 1`, `${location} 2`]).map((channelName, i) => ({
  name: channelName, id: `${name}:${i}`, state: 0, device: null, props: { video_format: '1920x1080', video_fps: '30' },
}));

const socket = io(process.env.SIGNALING || 'https://localhost:3443', {
  ca: fs.readFileSync(path.join(__dirname, 'cert.pem')),
  query: { mode: 'enum', name, location },
});

const status = (channel) => (channel.state ? `running${channel.device ? ' on ' + channel.device.name : ''}` : 'stopped');

const describe = (channel) => ({
  channelId: channel.id, channelPeerID: socket.id, channelType: receiver ? 2 : 1, channelState: channel.state,
  channelStatus: status(channel), name: channel.name, location,
});

const info = (channel, key) => ({
  type: receiver ? 'receiver' : 'publisher', 'stat::status': status(channel), 'peer::id': socket.id,
}[key] ?? channel.props[key] ?? null);

// 'name="value"' as Manager.SetProps and Channel.SetProps send it
function store(target, text) {
  const match = /^\s*([^=]+?)\s*=\s*"(.*)"\s*$/s.exec(text || '');
  if (match) target[match[1]] = match[2];
}

// A 24-bit BMP of width x height: a gradient in the channel's own colour, grey while stopped
function frame(channel, width, height) {
  const row = Math.ceil(width * 3 / 4) * 4;
  const bmp = Buffer.alloc(54 + row * height);
  bmp.write('BM');
  bmp.writeUInt32LE(bmp.length, 2);
  bmp.writeUInt32LE(54, 10);
  bmp.writeUInt32LE(40, 14);
  bmp.writeInt32LE(width, 18);
  bmp.writeInt32LE(height, 22);
  bmp.writeUInt16LE(1, 26);
  bmp.writeUInt16LE(24, 28);
  bmp.writeUInt32LE(row * height, 34);
  const seed = [...channel.name].reduce((sum, c) => sum * 31 + c.charCodeAt(0), 7);
  const colour = channel.state ? [seed & 255, (seed >> 8) & 255, (seed >> 16) & 255] : [128, 128, 128];
  for (let y = 0; y < height; y++) {
    for (let x = 0; x < width; x++) {
      colour.forEach((c, i) => { bmp[54 + y * row + x * 3 + i] = Math.round(c * (x + y) / (width + height)); });
    }
  }
  return bmp;
}

function answer({ command = {} } = {}) {
  const channel = channels.find((c) => c.name === command.channel_name);
  // Every channel_* command names one of the channels kept here
  if (command.command?.startsWith('channel_') && !channel) return [{ error: 'not_found', name: String(command.channel_name) }];
  switch (command.command) {
    case 'channels_enum':
      return [{ channels: channels.map(describe) }];
    case 'devices_enum':
      return [{ devices: devices.map((d) => ({ type: d.type, name: d.name, busy: channels.some((c) => c.device === d) })) }];
    case 'channel_start':
      if (receiver) {
        const output = /output_type=(.*)/.exec(command.params || '')?.[1] || 'NDI';
        channel.device = devices.find((d) => d.name === output) || { name: output };
      }
      channel.state = 1;
      return [{ channel: describe(channel) }];
    case 'channel_stop':
      Object.assign(channel, { state: 0, device: null });
      return [{ channel: describe(channel) }];
    case 'channel_info_get':
      return [{ props: (command.props || []).map((key) => ({ [key]: info(channel, key) })) }];
    case 'mng_props_get':
      return [{ props: (command.props || []).map((key) => ({ [key]: props[key] ?? null })) }];
    case 'channel_props_set':
      store(channel.props, command.props);
      return [null];
    case 'mng_props_set':
      store(props, command.props);
      return [null];
    case 'channel_props_remove':
      (command.props || []).forEach((key) => delete channel.props[key]);
      return [null];
    case 'mng_props_remove':
      (command.props || []).forEach((key) => delete props[key]);
      return [null];
    case 'channel_frame_get':
      return [{ binary: frame(channel, command.width || 300, command.height || 250).toJSON() }];
    case 'webguest:control:get':
      return [null, { response: webGuestSettings }];
    case 'webguest:control:set':
      webGuestSettings = command.value;
      return [null];
    default:
      return [{ error: 'unknown_command', name: String(command.command) }];
  }
}

socket.on('on_connection', ({ auth_id }) => {
  socket.emit('request', { from: auth_id, service: 'auth_room_name_mask', data: { room_name: room } }, (err, result) => {
    if (err) return console.error('room id refused', err);
    socket.emit('join', result.room_id, (joinErr, joined) => console.log(joinErr || `${name} joined ${room}:`, joined));
  });
});
socket.on('request', (data, ack) => {
  console.log('request', JSON.stringify(data));
  ack?.(...answer(data));
});
socket.on('message', (data) => {
  console.log('message', JSON.stringify(data));
  answer(data);
});
socket.on('connect_error', (err) => console.error('connect error:', err.message));
