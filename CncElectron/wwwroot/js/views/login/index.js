// Login page: the form posts LoginSuccess (no sign-in service: the user id is the access token), then the loading page.
(function () {
    var $ = app.$;
    $('#login').addEventListener('submit', function (e) {
        e.preventDefault();
        var userId = $('#userId').value;
        var headers = { access_token: userId, device_id: '', device: 'pc', platform: navigator.platform, language: 'zh', app_version_code: '' };
        app.post('/Login/LoginSuccess', {
            nickName: $('#nickName').value, userName: $('#nickName').value, userId: +userId, avatar: $('#avatar').value,
            token: userId, headers: JSON.stringify(headers)
        }, headers).then(function (r) {
            if (r.success) {
                location.href = '/Start/Index';
            } else {
                $('#error').textContent = 'Login failed';
            }
        });
    });
    $('#env').addEventListener('change', function () {
        app.get('/Login/CheangeEnv', { env: this.value });
    });
    $('#repair').addEventListener('click', function () {
        app.get('/Login/Repair');
    });
    app.get('/Login/GetOS').then(function (r) {
        $('#os').textContent = [r.os, r.cpu, r.memory].filter(Boolean).join(' / ');
    });
})();
