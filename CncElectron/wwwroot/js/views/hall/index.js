// The lobby: rooms (list, live updates, lookup, join, quick join), matchmaking, ready check, replays, chat, user and status.
(function () {
    var $ = app.$, rooms = {}, page = 1, pages = 1;
    var room = { window: 'createroom', url: '/Details/Index', width: 1000, height: 700 };

    function click(id, handler) {
        $(id).addEventListener('click', handler);
    }

    function showRooms() {
        $('#page').textContent = page + '/' + pages;
        $('#rooms').innerHTML = Object.keys(rooms).map(function (no) {
            var r = rooms[no];
            return '<tr><td>' + app.esc(r.roomNo) + '</td><td>' + app.esc(r.roomName) + '</td><td>' + app.esc(r.mapName) + '</td><td>'
                + app.esc((r.userNum || 0) + '/' + r.maxPlayers) + '</td><td>' + (r.isHavePas ? 'password' : '')
                + '</td><td><button data-room="' + app.esc(r.roomNo) + '">Join</button></td></tr>';
        }).join('');
    }

    function loadRooms() {
        app.get('/Hall/GetGameRoomInfoList', { page: page, limit: 10, version: $('#version').value, pas: $('#pas').checked }).then(function (r) {
            rooms = {};
            (r.data && r.data.list || []).forEach(function (item) {
                rooms[item.roomNo] = item;
            });
            pages = r.data && r.data.pages || 1;
            showRooms();
            if (!r.success && r.errorMsg) {
                app.notice(r.errorMsg);
            }
        });
    }

    app.on('push_room', function (r) {
        if (r.roomStatus === 2) {
            delete rooms[r.roomNo];
        } else {
            rooms[r.roomNo] = r;
        }
        showRooms();
    });
    $('#version').addEventListener('change', loadRooms);
    $('#pas').addEventListener('change', loadRooms);
    click('#prev', function () {
        page = Math.max(1, page - 1);
        loadRooms();
    });
    click('#next', function () {
        page = Math.min(pages, page + 1);
        loadRooms();
    });
    click('#find', function () {
        app.get('/Hall/GetRoomDetail', { roomNo: $('#roomNo').value }).then(function (r) {
            if (r.success) {
                rooms = {};
                rooms[r.data.roomNo] = r.data;
                showRooms();
            } else {
                app.notice(r.errorMsg);
            }
        });
    });
    click('#rooms', function (e) {
        var no = e.target.dataset.room;
        if (no) {
            app.get('/Hall/JoinGame', Object.assign({ gameRoomNo: no, password: $('#password').value }, room)).then(function (r) {
                app.notice(r.success ? 'Joining room ' + no : r.errorMsg);
            });
        }
    });
    click('#quick', function () {
        $('#quickStatus').textContent = 'Searching...';
        app.send('QuickJoinGame', Object.assign({ version: +$('#version').value, mapSha1: '' }, room));
    });
    click('#cancelQuick', function () {
        app.get('/Hall/CancelQuickJoin').then(function () {
            $('#quickStatus').textContent = 'Cancelled';
        });
    });
    app.on('QuickJoinGame', function () {
        $('#quickStatus').textContent = 'No room found';
    });
    app.on('quickjoin_status', function (s) {
        $('#quickStatus').textContent = s.type === 1 ? 'Joined' : 'Failed';
    });

    app.get('/Hall/GetGameRules', { type: 1, ladder: false }).then(function (r) {
        var d = r.data || {};
        $('#rule').textContent = r.success ? (d.seasonName || '') + ' ' + (d.isOpen ? 'open' : 'closed') + ', maps: '
            + (d.maps || []).map(function (m) { return m.mapName + (m.isDownload ? '' : ' (not downloaded)'); }).join(', ') : 'No rules';
    });
    function match(type) {
        app.get('/Hall/StartMatchIng', { operateType: type, gameType: 1, ladder: false }).then(function (r) {
            $('#matchStatus').textContent = r.success ? (type === 'START' ? 'Matching...' : 'Cancelled') : r.errorMsg || 'Failed';
        });
    }
    click('#match', function () {
        match('START');
    });
    click('#cancelMatch', function () {
        match('CANCEL');
    });
    app.on('matching_result', function (m) {
        $('#matchStatus').textContent = ['Match found', 'Confirming', 'Matched', 'Timed out', 'A player left', 'Kicked'][m.type];
        if (m.type === 0) {
            app.show('createroom', '/Modal/StartGame', 420, 220);
        } else if (m.type === 3 || m.type === 4) {
            app.send('CloseLobby', { window: 'createroom' });
        }
    });

    function readyInfo() {
        app.get('/Hall/GetReadyInfo').then(function (r) {
            $('#ready').textContent = 'Game files ' + (r.gameReady ? 'ok' : 'missing') + ', tested ' + r.tsReadyCheckStatus + ', Ares tested ' + r.aresReadyCheckStatus;
        });
    }
    click('#test', function () {
        app.get('/Hall/GameTest', { isAres: false });
    });
    click('#testAres', function () {
        app.get('/Hall/GameTest', { isAres: true });
    });
    app.on('READY_CHECK', function (c) {
        app.notice('Test ' + (c.gameMd ? 'passed' : 'failed') + (c.hashStatus ? '' : ', game files changed'));
        readyInfo();
    });

    click('#downloadReplay', function () {
        app.send('DownloadFile', { sign: 'replay', downLoadPath: $('#replay').value, date: $('#replayDate').value });
    });
    click('#serverReplay', function () {
        app.send('GameReplay', { name: $('#replay').value });
    });
    app.on('SendDownloadInfo', function (d) {
        if (d.sign === 'replay') {
            $('#replayStatus').textContent = d.nowPercentage + '%';
        }
    });

    app.on('lobby_chat_message', function (m) {
        $('#chat').insertAdjacentHTML('beforeend', '<li>' + app.esc(m.userName) + ': ' + app.esc(m.msg) + '</li>');
    });
    click('#send', function () {
        app.send('SendChat', { msg: $('#msg').value, noticeType: 0 });
        $('#msg').value = '';
    });
    app.on('UpdateNetworkInfo', function (n) {
        $('#net').textContent = 'Ping ' + n.tunnelPing + ' ms, loss ' + n.tunnelPkLose + ', server ' + n.serverStatus + ' ms, socket ' + n.wsStatus;
    });
    app.on('UpdateInfo', function (u) {
        $('#update').textContent = 'Version ' + u.version;
        if (u.status === 1) {
            app.show('createroom', '/Modal/UpdateCheck', 420, 260);
        }
    });
    $('#user').addEventListener('submit', function (e) {
        e.preventDefault();
        app.send('ModifyUserInfo', { nickName: $('#nick').value, avatar: $('#avatar').value });
    });
    $('#active').addEventListener('change', function () {
        app.send('ActiveStatusChange', { status: this.checked });
    });

    app.send('SizeLobby', { window: 'main', width: 1280, height: 720, isCenter: true });
    loadRooms();
    readyInfo();
})();
