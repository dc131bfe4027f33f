// The matched room: its map and players, ready and start, leave.
(function () {
    var $ = app.$;

    function showPlayers(players) {
        $('#players').innerHTML = (players || []).map(function (p) {
            return '<li>' + app.esc(p.name) + (p.isHost ? ' (host)' : '') + (p.ready ? ', ready' : '') + '</li>';
        }).join('');
    }

    function showRoom(r) {
        if (r) {
            $('#roomNo').textContent = r.roomNo;
            $('#mapName').textContent = r.mapName || '';
            showPlayers(r.players);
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
    app.get('/Details/GetMatchingRoomInfo').then(function (r) {
        showRoom(r.data);
    });
})();
