// Renders the pages' <script type="text/html"> templates: {{expr | filter}}, {{if}}/{{else}}/{{/if}},
// {{each list as item i}}/{{/each}}; output is escaped.
var template = (function () {
    var cache = {};

    function compile(source) {
        var code = 'var o="";with($d){';
        source.split(/\{\{([\s\S]*?)\}\}/).forEach(function (part, index) {
            if (index % 2 === 0) {
                code += 'o+=' + JSON.stringify(part) + ';';
                return;
            }
            part = part.trim();
            var each = /^each\s+(.+?)\s+as\s+(\w+)(?:\s+(\w+))?$/.exec(part);
            if (/^if\s/.test(part)) {
                code += 'if(' + part.slice(3) + '){';
            } else if (/^else\s+if\s/.test(part)) {
                code += '}else if(' + part.replace(/^else\s+if\s/, '') + '){';
            } else if (part === 'else') {
                code += '}else{';
            } else if (part === '/if') {
                code += '}';
            } else if (each) {
                code += '(' + each[1] + '||[]).forEach(function(' + each[2] + ',' + (each[3] || '$i') + '){';
            } else if (part === '/each') {
                code += '});';
            } else {
                var filters = part.split(/(?<!\|)\|(?!\|)/);
                var value = filters.shift();
                filters.forEach(function (name) {
                    value = '$f.' + name.trim() + '(' + value + ')';
                });
                code += 'o+=$e(' + value + ');';
            }
        });
        return new Function('$d', '$f', '$e', code + '}return o;');
    }

    function render(id, data) {
        var source = document.getElementById(id);
        cache[id] = cache[id] || compile(source.innerHTML);
        return cache[id](data || {}, render.filters, function (value) {
            return String(value == null ? '' : value).replace(/[&<>"']/g, function (c) {
                return '&#' + c.charCodeAt(0) + ';';
            });
        });
    }

    // translate: the page's Chinese text, or its English from render.dict when the language is en
    render.lang = localStorage.getItem('language') || 'zh';
    render.dict = {};
    render.filters = {
        translate: function (text) {
            return render.lang === 'en' && render.dict[text] || text;
        },
        translateCss: function (name) {
            return render.lang === 'en' ? name + ' ' + name + '-en' : name;
        }
    };
    return render;
})();
