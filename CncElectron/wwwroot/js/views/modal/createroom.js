// Room form: the last used map, the local maps of a mode; creating opens the room window.
(function () {
    var $ = app.$, maps = [], last = null;

    function option(value, text) {
        return '<option value="' + app.esc(value) + '">' + app.esc(text) + '</option>';
    }

    function loadMaps() {
        app.get('/Modal/GetMaps', { page: 1, limit: 50, model: $('#mode').value }).then(function (list) {
            var mode = $('#mode').value, first = last && (last.models || []).indexOf(mode) >= 0 ? [last] : [];
            maps = first.concat(list.filter(function (m) {
                return !first.length || m.shA1 !== last.mapSha1;
            }).map(function (m) {
                return { name: m.name, mapSha1: m.shA1, imageUrl: '' };
            }));
            $('#map').innerHTML = maps.map(function (m, i) {
                return option(i, m.name);
            }).join('');
        });
    }

    app.get('/Modal/GetLastUseMap').then(function (r) {
        last = r.data;
        $('#mode').innerHTML = (last ? last.models || [last.lastModel] : ['Battle']).map(function (mode) {
            return option(mode, mode);
        }).join('');
        $('#mode').value = last ? last.lastModel : 'Battle';
        loadMaps();
    });
    $('#mode').addEventListener('change', loadMaps);
    $('#create').addEventListener('click', function () {
        var map = maps[$('#map').value] || {};
        app.show('createroom', '/Details/Index', 1000, 700);
        app.send('CreatRoom', {
            password: $('#password').value, gameRoomName: $('#gameRoomName').value, maxPlayers: +$('#maxPlayers').value,
            tunnelIndex: +$('#tunnelIndex').value, mapName: map.name, mapSha1: map.mapSha1, model: $('#mode').value,
            imageUrl: map.imageUrl, gameVersion: map.gameVersion || 0, label: (map.labels || [])[0] || '', testMap: $('#testMap').checked
        });
        app.send('CloseLobby', { window: 'createroommodal' });
    });
})();
