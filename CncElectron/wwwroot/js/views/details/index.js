// The game room: players (slots, AI, kick), options, map change, chat, ready and start, leave.
(function () {
    var $ = app.$, players = [], maps = [], mode = '';
    var fields = ['sideId', 'colorId', 'teamId', 'startingLocation', 'aiLevel'];

    function showPlayers(list) {
        players = list || [];
        $('#players').innerHTML = players.map(function (p, i) {
            var ai = p.isAi;
            return '<tr data-i="' + i + '"><td>' + app.esc(p.name) + (p.isHost ? ' (host)' : '') + '</td>' + fields.map(function (f) {
                return '<td><input type="number" style="width:4em" data-f="' + f + '" value="' + app.esc(p[f]) + '" /></td>';
            }).join('') + '<td><input type="checkbox" data-f="ready"' + (p.ready ? ' checked' : '') + ' /></td><td><button data-op="0">Save</button>'
                + '<button data-op="' + (ai ? 3 : 4) + '">' + (ai ? 'Remove' : 'Kick') + '</button></td></tr>';
        }).join('');
    }

    function showOptions(list) {
        $('#options').innerHTML = (list || []).map(function (o) {
            return '<tr><td>' + app.esc(o.cnValue || o.key) + '</td><td><input data-key="' + app.esc(o.key) + '" value="' + app.esc(o.value) + '" /></td></tr>';
        }).join('');
    }

    function showMap(r) {
        $('#mapName').textContent = r.mapName || '';
        mode = r.mode || r.mapType || mode;
        $('#mode').textContent = mode;
        app.get('/Modal/GetMaps', { page: 1, limit: 50, model: mode }).then(function (list) {
            maps = list;
            $('#maps').innerHTML = maps.map(function (m, i) {
                return '<option value="' + i + '">' + app.esc(m.name) + '</option>';
            }).join('');
        });
    }

    function showRoom(r) {
        if (r) {
            $('#roomNo').textContent = r.roomNo;
            $('#roomName').textContent = r.roomName || '';
            showMap(r);
            showPlayers(r.players);
            showOptions(r.gameOption);
        }
    }

    function readyOrStart(status) {
        app.get('/Details/ReadyOrStartGame', { status: status }).then(function (r) {
            if (!r.success && r.errorMsg) {
                app.notice(r.errorMsg);
            }
        });
    }

    app.on('join_result', showRoom);
    app.on('UpdatePlayerList', function (r) {
        showPlayers(r.players);
    });
    app.on('UpdateGameOption', function (r) {
        showOptions(r.optionInfos);
    });
    app.on('RoomChangeMap', showMap);
    app.on('SendChat', function (m) {
        $('#chat').insertAdjacentHTML('beforeend', '<li>' + app.esc(m.userName) + ': ' + app.esc(m.msg) + '</li>');
    });

    $('#players').addEventListener('click', function (e) {
        var op = e.target.dataset.op, row = e.target.closest('tr');
        if (op) {
            var player = Object.assign({}, players[row.dataset.i], { hostOperation: +op });
            row.querySelectorAll('[data-f]').forEach(function (input) {
                player[input.dataset.f] = input.type === 'checkbox' ? input.checked : +input.value;
            });
            app.send('SavePlayer', player);
        }
    });
    $('#addAi').addEventListener('click', function () {
        app.send('SavePlayer', { hostOperation: 1, aiLevel: +$('#aiLevel').value, sideId: -1, colorId: -1, teamId: -1, startingLocation: -1 });
    });
    $('#options').addEventListener('change', function (e) {
        app.send('UpdateGameOption', { key: e.target.dataset.key, value: e.target.value });
    });
    $('#changeMap').addEventListener('click', function () {
        var m = maps[$('#maps').value];
        if (m) {
            app.send('RoomChangeMap', { mapSha1: m.shA1, mapGameMode: mode, mapName: m.name, imageUrl: '', label: '' });
        }
    });
    $('#send').addEventListener('click', function () {
        app.send('SendChat', { msg: $('#msg').value, noticeType: 0 });
        $('#msg').value = '';
    });
    $('#ready').addEventListener('click', function () {
        readyOrStart(false);
    });
    $('#start').addEventListener('click', function () {
        readyOrStart(true);
    });
    $('#leave').addEventListener('click', function () {
        app.send('LeaveRoom');
        app.send('CloseLobby', { window: 'createroom' });
    });
    (function load() {
        app.get('/Details/GetMatchingRoomInfo').then(function (r) {
            if (r.data) {
                showRoom(r.data);
            } else {
                setTimeout(load, 500);
            }
        });
    })();
})();
