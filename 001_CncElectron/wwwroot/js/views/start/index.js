// Loading page: shows the loading steps; once the lobby channels are joined (step 2) the hall opens.
(function () {
    app.on('LOADING_PROCESS', function (step) {
        app.$('#step').textContent = step;
        if (step === 2) {
            location.href = '/Hall/Index';
        }
    });
    app.send('LaunchLobby');
})();
