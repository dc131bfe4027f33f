// Volume page: the three volumes of the game settings.
(function () {
    var names = ['soundVolume', 'voiceVolume', 'scoreVolume'];
    app.get('/Modal/GetGameSettings').then(function (s) {
        names.forEach(function (name) {
            if (s[name] != null) {
                app.$('#' + name).value = s[name];
            }
        });
    });
    app.$('#save').addEventListener('click', function () {
        var volumes = {};
        names.forEach(function (name) {
            volumes[name] = app.$('#' + name).value;
        });
        app.get('/Modal/SetVolume', volumes).then(function (r) {
            app.$('#result').textContent = r.success ? 'Saved' : r.errorMsg;
        });
    });
})();
