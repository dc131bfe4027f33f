// Notice dialog: the text of a notice and the action its code asks for (settings, pre-game test, update).
(function () {
    var params = new URLSearchParams(location.search), code = +params.get('code'), button = app.$('#action');
    var actions = {
        303: ['Update', function () {
            app.show('createroom', '/Modal/UpdateCheck', 420, 260);
        }],
        304: ['Settings', function () {
            app.show('settingmodal', '/Modal/Setting', 800, 600);
        }],
        305: ['Test now', function () {
            app.get('/Hall/GameTest', { isAres: false });
        }],
        306: ['Leave the room and test', function () {
            app.send('LeaveRoom');
            app.send('CloseLobby', { window: 'createroom' });
            app.get('/Hall/GameTest', { isAres: false });
        }]
    };
    app.$('#msg').textContent = params.get('msg');
    if (actions[code]) {
        button.textContent = actions[code][0];
        button.hidden = false;
        button.addEventListener('click', function () {
            actions[code][1]();
            app.send('CloseLobby', { window: 'noticemodal' });
        });
    }
})();
