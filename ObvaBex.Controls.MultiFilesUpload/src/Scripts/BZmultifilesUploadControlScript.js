// Run time of the upload control: loads the upload area into each control's container, keeps to
// FileLimit and AllowedTypes, posts the files to the handler and lists the rows it created.
(function () {
    'use strict';
    var handler = 'BZmultifilesUpload.handler';
    var mapped = ['AssociationSO', 'AssociationMethod', 'IdProperty', 'FileNameProperty', 'FileSizeProperty', 'FileContentProperty', 'GroupKeyProperty'];

    function post(method, body) {
        return fetch(handler + '?method=' + method, { method: 'POST', body: body, credentials: 'same-origin' }).then(function (r) {
            return r.text().then(function (text) {
                if (!r.ok) { throw new Error(text || r.statusText); }
                return text;
            });
        });
    }

    function extension(name) {
        var dot = name.lastIndexOf('.');
        return dot < 0 ? '' : name.substring(dot).toLowerCase();
    }

    function size(bytes) {
        return bytes < 1024 ? bytes + ' B' : bytes < 1048576 ? (bytes / 1024).toFixed(1) + ' KB' : (bytes / 1048576).toFixed(1) + ' MB';
    }

    function init(control) {
        var attr = function (name) { return control.getAttribute(name) || ''; };
        var container = control.querySelector('.container');
        var allowed = attr('AllowedTypes').split(/[,; ]+/).filter(Boolean).map(function (t) { return (t.charAt(0) === '.' ? t : '.' + t).toLowerCase(); });
        var limit = parseInt(attr('FileLimit'), 10) || 0;
        var groupKey = window.crypto && crypto.randomUUID ? crypto.randomUUID() : Date.now().toString(36) + Math.random().toString(36).slice(2);
        var count = 0;

        post('getInternalControl', new URLSearchParams({ watermarkText: attr('WatermarkText'), allowedTypes: attr('AllowedTypes'), fileLimit: attr('FileLimit') })).then(function (html) {
            container.innerHTML = html;
            var zone = container.querySelector('.bzmfu-dropzone');
            var input = container.querySelector('.bzmfu-input');
            var list = container.querySelector('.bzmfu-list');
            var message = container.querySelector('.bzmfu-message');

            function refresh() {
                var full = limit > 0 && count >= limit;
                zone.classList.toggle('full', full);
                input.disabled = full;
            }

            function upload(chosen) {
                var files = Array.prototype.slice.call(chosen);
                var notes = [];
                files = files.filter(function (f) {
                    var ok = !allowed.length || allowed.indexOf(extension(f.name)) >= 0;
                    if (!ok) { notes.push(f.name + ' is not an allowed type (' + allowed.join(', ') + ').'); }
                    return ok;
                });
                if (limit > 0 && count + files.length > limit) {
                    notes.push('At most ' + limit + ' files may be uploaded; ' + (files.length - Math.max(0, limit - count)) + ' left out.');
                    files = files.slice(0, Math.max(0, limit - count));
                }
                message.textContent = notes.join(' ');
                if (!files.length) { return; }

                var data = new FormData();
                mapped.forEach(function (name) { data.append(name, attr(name)); });
                data.append('GroupKey', groupKey);
                files.forEach(function (f) { data.append('files', f, f.name); });
                count += files.length;
                refresh();
                post('uploadFiles', data).then(function (text) {
                    JSON.parse(text).forEach(function (row) {
                        var item = document.createElement('li');
                        item.setAttribute('data-id', row.Id);
                        item.textContent = 'ID ' + row.Id + ': ' + row.Name + ' (' + size(row.Size) + ')';
                        list.appendChild(item);
                    });
                }).catch(function (err) {
                    count -= files.length;
                    refresh();
                    message.textContent = 'Upload failed: ' + err.message;
                });
            }

            zone.addEventListener('click', function (e) { if (e.target !== input && !input.disabled) { input.click(); } });
            zone.addEventListener('keydown', function (e) { if ((e.key === 'Enter' || e.key === ' ') && !input.disabled) { e.preventDefault(); input.click(); } });
            zone.addEventListener('dragover', function (e) { e.preventDefault(); zone.classList.add('dragover'); });
            zone.addEventListener('dragleave', function () { zone.classList.remove('dragover'); });
            zone.addEventListener('drop', function (e) {
                e.preventDefault();
                zone.classList.remove('dragover');
                if (!input.disabled) { upload(e.dataTransfer.files); }
            });
            input.addEventListener('change', function () { upload(input.files); input.value = ''; });
        }).catch(function (err) {
            container.textContent = 'The upload area could not be loaded: ' + err.message;
        });
    }

    function start() {
        Array.prototype.forEach.call(document.querySelectorAll('div[watermarktext] > .container'), function (c) { init(c.parentNode); });
    }

    if (document.readyState === 'loading') { document.addEventListener('DOMContentLoaded', start); } else { start(); }
})();
