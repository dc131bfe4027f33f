// Online maps: the catalogue with its filters and pages, a map's details, report, and download with its progress.
(function () {
    var $ = app.$, page = 1, pages = 1, maps = [];

    function load() {
        app.get('/Modal/HomeGetMapList', {
            pageNum: page, pageSize: 10, category: 0, model: $('#model').value, key: $('#key').value, label: '', sort: $('#sort').value,
            asc: $('#asc').checked, playerNum: $('#playerNum').value || 0, hot: 0, newest: 0, isPrivate: $('#isPrivate').checked ? 1 : 0
        }).then(function (r) {
            maps = r.data && r.data.list || [];
            pages = r.data && r.data.pages || 1;
            $('#page').textContent = page + '/' + pages;
            $('#maps').innerHTML = maps.map(function (m, i) {
                return '<tr><td>' + app.esc(m.name) + '</td><td>' + app.esc(m.author) + '</td><td>' + m.maxPlayerNum + ' players</td><td id="p-'
                    + app.esc(m.mapSha1) + '">' + (m.isDownload ? 'downloaded' : '') + '</td><td><button data-i="' + i + '" data-do="info">Details</button>'
                    + '<button data-i="' + i + '" data-do="report">Report</button><button data-i="' + i + '" data-do="download">Download</button></td></tr>';
            }).join('');
        });
    }

    $('#maps').addEventListener('click', function (e) {
        var m = maps[e.target.dataset.i], action = e.target.dataset.do;
        if (action === 'info') {
            app.get('/Hall/GetMap', { mapSha1: m.mapSha1, model: m.lastModel || '', gameVersion: m.gameVersion }).then(function (r) {
                $('#detail').textContent = r.data ? r.data.name + ': ' + (r.data.description || '') + ' (' + (r.data.models || []).join(', ') + ')'
                    + (r.data.isDownload ? ', downloaded' : '') : 'No details';
            });
        } else if (action === 'report') {
            app.get('/Modal/ReportMapInfo', { mapId: m.id, reasonId: 1 }).then(function (r) {
                app.notice(r.success ? 'Reported' : r.errorMsg);
            });
        } else if (action === 'download') {
            app.send('DownloadFile', { sign: m.mapSha1, downLoadPath: m.mapUrl, isMain: true });
        }
    });
    app.on('SendDownloadInfo', function (d) {
        var cell = document.getElementById('p-' + d.sign);
        if (cell) {
            cell.textContent = d.nowPercentage + '%';
        }
    });
    $('#search').addEventListener('click', function () {
        page = 1;
        load();
    });
    $('#prev').addEventListener('click', function () {
        page = Math.max(1, page - 1);
        load();
    });
    $('#next').addEventListener('click', function () {
        page = Math.min(pages, page + 1);
        load();
    });
    load();
})();
