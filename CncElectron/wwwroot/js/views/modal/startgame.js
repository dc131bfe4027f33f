// Accept or deny a made match; once everyone accepts, this window shows the matched room.
(function () {
    function answer(type) {
        return app.get('/Hall/StartMatchIng', { operateType: type, window: 'createroom', url: '/Details/Match', width: 1000, height: 700 });
    }
    app.$('#accept').addEventListener('click', function () {
        answer('ACCEPT').then(function (r) {
            app.$('#status').textContent = r.success ? 'Waiting for the other players...' : r.errorMsg;
        });
    });
    app.$('#deny').addEventListener('click', function () {
        answer('DENIED').then(function () {
            app.send('CloseLobby', { window: 'createroom' });
        });
    });
})();
