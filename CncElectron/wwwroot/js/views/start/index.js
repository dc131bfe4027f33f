// Loading page: shows the loading steps; once the lobby channels are joined (step 2) the hall opens. A step sent
// while the window was still changing pages is missed, so once the lobby exists the hall opens after a while anyway.
(function () {
    function hall() {
        location.href = '/Hall/Index';
    }
    app.on('LOADING_PROCESS', function (step) {
        app.$('#step').textContent = step;
        if (step === 2) {
            hall();
        }
    });
    setInterval(function () {
        app.get('/Hall/GetGameRoomInfoList', { page: 1, limit: 1, version: -1, pas: false }).then(function (r) {
            if (r.success) {
                hall();
            }
        });
    }, 5000);
    app.send('LaunchLobby');
})();
