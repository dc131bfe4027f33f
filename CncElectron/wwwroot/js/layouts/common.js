// Shared by every page: JSON requests to the controllers, and the IPC to the main process.
var app = (function () {
    // ChannelMsgType of ClientCore/Enums.cs, in order: the main process sends the number
    var types = ['None', 'LaunchLobby', 'ShowLobby', 'SizeLobby', 'CloseLobby', 'OperateWindow', 'WindowAction',
        'WindowMaxStatus', 'OpenDefaultBrowser', 'ModifyUserInfo', 'LOADING_PROCESS', 'CreatRoom', 'JoinGame',
        'QuickJoinGame', 'quickjoin_status', 'join_result', 'push_room', 'SavePlayer', 'UpdatePlayerList',
        'UpdateGameOption', 'RoomChangeMap', 'SendChat', 'lobby_chat_message', 'LeaveRoom', 'StartGame', 'READY_CHECK',
        'matching_result', 'DownloadFile', 'SendDownloadInfo', 'FindGamePath', 'GameReplay', 'CheckOrUpdate',
        'UpdateInfo', 'UpdateNetworkInfo', 'ActiveStatusChange', 'DataTransmission', 'SendWebNotice'];
    var ipc = window.require && require('electron') ? require('electron').ipcRenderer : null;
    var handlers = {};

    function query(params) {
        return Object.keys(params || {}).map(function (k) {
            return encodeURIComponent(k) + '=' + encodeURIComponent(params[k] == null ? '' : params[k]);
        }).join('&');
    }

    function request(url, options) {
        return fetch(url, options).then(function (r) {
            return r.text();
        }).then(function (text) {
            return text ? JSON.parse(text) : {};
        });
    }

    var self = {
        $: function (selector, root) {
            return (root || document).querySelector(selector);
        },
        get: function (url, params) {
            return request(url + (params ? '?' + query(params) : ''));
        },
        post: function (url, body, headers) {
            return request(url, { method: 'POST', body: JSON.stringify(body), headers: Object.assign({ 'Content-Type': 'application/json' }, headers) });
        },
        send: function (type, info) {
            if (ipc) {
                ipc.send('ToMainSyncMessage', JSON.stringify({ msgType: type, jsonInfo: info || {} }));
            }
        },
        on: function (type, handler) {
            (handlers[type] = handlers[type] || []).push(handler);
        },
        show: function (window, url, width, height) {
            self.send('ShowLobby', { window: window, url: url, width: width, height: height });
        },
        notice: function (text) {
            var box = self.$('#notice');
            if (!box) {
                box = document.body.appendChild(document.createElement('p'));
                box.id = 'notice';
            }
            box.textContent = text;
        },
        esc: function (value) {
            return String(value == null ? '' : value).replace(/[&<>"']/g, function (c) {
                return '&#' + c.charCodeAt(0) + ';';
            });
        }
    };

    if (ipc) {
        ipc.on('WebSyncHeartbeat', function () {
            ipc.send('WebSyncHeartbeat', '');
        });
        ipc.on('WebSyncFromElectron', function (event, message) {
            message = typeof message === 'string' ? JSON.parse(message) : message;
            var type = typeof message.msgType === 'number' ? types[message.msgType] : message.msgType;
            var info = message.jsonInfo ? JSON.parse(message.jsonInfo) : null;
            (handlers[type] || []).forEach(function (handler) {
                handler(info);
            });
        });
    }

    // a notice with a code (or NOT_READY = 7) opens the notice dialog with its action
    self.on('SendWebNotice', function (notice) {
        self.notice(notice.msg);
        if (notice.type === 7 || [301, 303, 304, 305, 306].indexOf(notice.code) >= 0) {
            self.show('noticemodal', '/Modal/Index?' + query({ code: notice.code, msg: notice.msg }), 420, 220);
        }
    });

    // window buttons: data-window (own name) with data-type (min, max, normal, hide) or data-close;
    // data-show="window url width height" opens a page; data-link opens the default browser
    document.addEventListener('click', function (e) {
        var el = e.target.closest('[data-window],[data-show],[data-link]');
        if (!el) {
            return;
        }
        if (el.hasAttribute('data-close')) {
            self.send('CloseLobby', { window: el.dataset.window });
        } else if (el.dataset.show) {
            var show = el.dataset.show.split(' ');
            self.show(show[0], show[1], +show[2], +show[3]);
        } else if (el.dataset.link) {
            self.send('OpenDefaultBrowser', { url: new URL(el.dataset.link, location.href).href });
        } else if (el.dataset.type) {
            self.send('OperateWindow', { window: el.dataset.window, size: el.dataset.type });
        }
    });
    return self;
})();
