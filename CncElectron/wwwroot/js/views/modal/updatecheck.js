// Update check: asks the platform for a newer version, and installs it when one is offered.
(function () {
    var $ = app.$;
    app.on('UpdateInfo', function (u) {
        $('#version').textContent = (u.status === 1 ? 'New version ' : 'Up to date, version ') + (u.version || '');
        $('#note').textContent = u.note || '';
        $('#update').hidden = u.status !== 1;
    });
    app.on('DataTransmission', function (d) {
        if (d.nowPercentage != null) {
            $('#progress').textContent = d.nowPercentage + '%';
        }
    });
    $('#update').addEventListener('click', function () {
        app.send('CheckOrUpdate', { status: '1' });
    });
    app.send('CheckOrUpdate', { status: '0' });
})();
