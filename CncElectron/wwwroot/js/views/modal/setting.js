// Settings page (compiled view Modal/setting): game settings, auto clicker, game path search and game download, language.
(function () {
    var $ = app.$, state = {};
    var sizes = ['800x600', '1024x768', '1280x720', '1280x1024', '1366x768', '1440x900', '1600x900', '1920x1080', '2560x1440', '3840x2160'];
    var modes = [{ code: 'WIDESCREEN', name: '宽屏' }, { code: 'FULLSCREEN', name: '全屏' }, { code: 'WINDOWED', name: '窗口' }];
    template.dict = {
        '游戏设置': 'Game settings', '辅助功能': 'Assist', '点击次数': 'Clicks', '开启鼠标连点器': 'Turn on the auto clicker',
        '先按下Shift，再按鼠标左键，即开始连点': 'Hold Shift, then press the left mouse button to start clicking', '确定': 'OK', '取消': 'Cancel',
        '屏幕分辨率': 'Resolution', '显示模式': 'Display mode', '运行方式': 'Run on', '单核CPU': 'One CPU core', '多核CPU': 'All CPU cores',
        '游戏路径': 'Game path', '请输入游戏路径': 'Enter the game path', '自动搜索': 'Search', '下载游戏': 'Download the game',
        '切换语言': 'Language', '跳过结束界面': 'Skip the score screen', '全屏适配': 'fits the screen', '游戏下载中': 'Downloading the game',
        '游戏解压中': 'Unpacking the game', '取消下载': 'Cancel download', '宽屏': 'Widescreen', '全屏': 'Full screen', '窗口': 'Windowed',
        '未找到游戏': 'No game found', '下载失败': 'Download failed'
    };

    function t(text) {
        return template.filters.translate(text);
    }

    function error(text) {
        $('.setting-error').textContent = text || '';
    }

    // the folder of a chosen or found gamemd.exe
    function folder(path) {
        return /\.exe$/i.test(path) ? path.replace(/[\\/][^\\/]*$/, '') : path;
    }

    function read() {
        state.gamePath = $('.J_fileGameUrl').value;
        state.singleCpu = $('#setting-select-cup').checked;
        state.skipScoreScreen = $('#settingCheckbox').checked;
        state.clicktorOpen = $('#connectorcheck').checked;
        state.clickCounts = $('.setting-connector-input input').value;
    }

    function render() {
        $('.translate-modal-content').innerHTML = template('translate-modal-content-script');
        var max = (state.gameMScreen || '').split('x');
        var options = sizes.filter(function (size) {
            var s = size.split('x');
            return !max[1] || +s[0] <= +max[0] && +s[1] <= +max[1];
        });
        if (max[1] && options.indexOf(state.gameMScreen) < 0) {
            options.push(state.gameMScreen);
        }
        $('.resolving-select-ul').innerHTML = template('resolving-select-ul-script', {
            type: 2, options: options.map(function (size) { return { size: size, isFull: size === state.gameMScreen }; })
        });
        $('.resolvingType-select-ul').innerHTML = template('resolving-select-ul-script', { type: 1, options: modes });
        $('.resolving-select .gx-menu-in').textContent = state.gameScreen || '';
        $('.resolvingType-select .gx-menu-in').textContent = t((modes.find(function (m) { return m.code === state.windowModel; }) || modes[0]).name);
        $('.language-select .gx-menu-in').textContent = template.lang === 'en' ? 'English' : '简体中文';
        $(state.singleCpu === false ? '#setting-select-cuptwo' : '#setting-select-cup').checked = true;
        $('.J_fileGameUrl').value = state.gamePath || '';
        $('#settingCheckbox').checked = !!state.skipScoreScreen;
        $('#connectorcheck').checked = !!state.clicktorOpen;
        $('.setting-connector-input input').value = state.clickCounts || 5;
        $('.setting-connector-input').classList.toggle('hide', !state.clicktorOpen);
        $('#J_fileGame').addEventListener('change', function () {
            var file = this.files[0];
            if (file) {
                $('.J_fileGameUrl').value = folder(file.path || file.name);
            }
        });
    }

    function progress(percent, unpacking) {
        var modal = $('#DownGameModal');
        $('.DownGameText', modal).style.display = $('.DownGameModal-pre', modal).style.display = unpacking ? 'none' : '';
        $('.DownGameZip', modal).style.display = $('.DownGameModal-zip', modal).style.display = unpacking ? '' : 'none';
        modal.querySelectorAll('.DownGameModal-bor').forEach(function (bar) {
            bar.style.width = percent + '%';
        });
        $('.DownGameModal-num', modal).textContent = percent + '%';
    }

    function closeDownload() {
        $('#DownGameModal').classList.remove('in');
    }

    document.addEventListener('click', function (e) {
        var el = e.target, tab = el.closest('.setting-modal-header-nav-item'), menu = el.closest('.gx-menu');
        if (tab) {
            document.querySelectorAll('.setting-modal-header-nav-item').forEach(function (item) {
                item.classList.toggle('setting-modal-header-nav-item-active', item === tab);
            });
            $('.setting-index').classList.toggle('hide', tab.dataset.index !== '1');
            $('.setting-connector').classList.toggle('hide', tab.dataset.index !== '2');
        }
        var opened = menu && !el.closest('.gx-menu-ul') && !menu.classList.contains('open');
        document.querySelectorAll('.gx-menu.open').forEach(function (open) {
            open.classList.remove('open');
        });
        if (opened) {
            menu.classList.add('open');
        }
        if (el.closest('.resolving-a')) {
            state.gameScreen = el.closest('.resolving-a').dataset.type;
            $('.resolving-select .gx-menu-in').textContent = state.gameScreen;
        } else if (el.closest('.resolvingtype-a')) {
            state.windowModel = el.closest('.resolvingtype-a').dataset.type;
            $('.resolvingType-select .gx-menu-in').textContent = el.closest('.resolvingtype-a').textContent.trim();
        } else if (el.closest('.language-select a[data-type]')) {
            read();
            template.lang = el.closest('a').dataset.type;
            localStorage.setItem('language', template.lang);
            render();
        } else if (el.closest('.J_settingbtn')) {
            read();
            app.get('/Modal/SetGameSettings', {
                gamePath: state.gamePath, gameScreen: state.gameScreen, windowMode: state.windowModel, clicktorOpen: state.clicktorOpen,
                clickCounts: state.clickCounts, skipScoreScreen: state.skipScoreScreen, singleCpu: state.singleCpu
            }).then(function (r) {
                if (r.success) {
                    app.send('OperateWindow', { window: 'settingmodal', size: 'hide' });
                } else {
                    error(r.errorMsg);
                }
            });
        } else if (el.closest('.J_settingClose')) {
            app.send('OperateWindow', { window: 'settingmodal', size: 'hide' });
        } else if (el.closest('.J_setting-autoUrl')) {
            $('.J_fileGameUrl_autoloading').classList.remove('hide');
            app.send('FindGamePath', { status: true });
        } else if (el.closest('.J_setting-downGame')) {
            $('#DownGameModal').innerHTML = template('DownGameModal-script');
            $('#DownGameModal').classList.add('in');
            progress(0, false);
            app.send('DownloadFile', { sign: 'game' });
        } else if (el.closest('.J_DownGameModal-close')) {
            app.send('DownloadFile', { sign: 'game', isCancel: true });
            closeDownload();
        }
    });
    document.addEventListener('change', function (e) {
        if (e.target.id === 'connectorcheck') {
            $('.setting-connector-input').classList.toggle('hide', !e.target.checked);
        }
    });

    app.on('FindGamePath', function (paths) {
        $('.J_fileGameUrl_autoloading').classList.add('hide');
        if (paths && paths.length) {
            $('.J_fileGameUrl').value = folder(paths[0]);
        } else {
            error(t('未找到游戏'));
        }
    });
    app.on('SendDownloadInfo', function (d) {
        var percent = parseFloat(d.nowPercentage);
        if (percent === 101) {
            $('.J_fileGameUrl').value = folder(d.savePath);
            closeDownload();
        } else if (percent < 0) {
            error(t('下载失败'));
            closeDownload();
        } else if ($('#DownGameModal').classList.contains('in')) {
            progress(percent, d.sign === 'game-zip');
        }
    });

    render();
    app.get('/Modal/GetGameSettings').then(function (s) {
        Object.assign(state, s);
        render();
    });
})();
