// The author's maps: list, author application, and upload of map, preview and config files.
(function () {
    var $ = app.$;

    function list(id, separator) {
        return $('#' + id).value.split(separator || /[\r\n]+/).map(function (s) { return s.trim(); }).filter(Boolean);
    }

    function load() {
        app.get('/Hall/AuthorGetMap', { page: 1, limit: 20, status: 0, isPrivate: $('#listPrivate').checked ? 1 : 0 }).then(function (r) {
            $('#list').innerHTML = (r.data && r.data.list || []).map(function (m) {
                return '<tr><td>' + m.mapId + '</td><td>' + app.esc(m.mapName) + '</td><td>' + app.esc(m.mapVersion) + '</td><td>' + app.esc(m.description) + '</td></tr>';
            }).join('');
        });
    }

    // the host gives a chosen file its path; a plain browser gives only its name
    document.querySelectorAll('input[type=file]').forEach(function (input) {
        input.addEventListener('change', function () {
            $('#' + input.dataset.to).value = Array.prototype.map.call(input.files, function (f) { return f.path || f.name; }).join('\n');
        });
    });
    $('#load').addEventListener('click', load);
    $('#apply').addEventListener('click', function () {
        app.get('/Hall/ApplyToAuthor', { reason: $('#reason').value, qq: $('#qq').value }).then(function (r) {
            app.notice(r.success ? 'Application sent' : r.errorMsg);
        });
    });
    $('#upload').addEventListener('submit', function (e) {
        e.preventDefault();
        var gameVersion = +$('#gameVersion').value;
        app.post('/Hall/UploadMap', {
            mapId: +$('#mapId').value, name: $('#name').value, authorName: $('#authorName').value, version: $('#version').value,
            desc: $('#desc').value, models: list('models', ','), maps: list('maps'), mapConfiges: list('mapConfiges'),
            imageFilePath: $('#imageFilePath').value, isAres: gameVersion === 1, isPrivate: $('#isPrivate').checked,
            gameVersion: gameVersion, preset: $('#preset').value
        }).then(function (r) {
            $('#result').textContent = r.success ? 'Uploaded' : r.errorMsg;
            load();
        });
    });
    load();
})();
