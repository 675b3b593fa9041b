// Licence dialog: shows what the handler reports about the licence and checks a typed key.
(function () {
    'use strict';
    var handler = 'BZmultifilesUpload.handler';

    function post(method, params) {
        return fetch(handler + '?method=' + method, { method: 'POST', body: new URLSearchParams(params || {}), credentials: 'same-origin' }).then(function (r) {
            return r.text().then(function (text) {
                if (!r.ok) { throw new Error(text || r.statusText); }
                return text;
            });
        });
    }

    function start() {
        var page = document.getElementById('BZmultifilesUploadLicense_PageInternal');
        if (!page) { return; }
        page.innerHTML = '<div class="bzmfu-license-info" id="BZmultifilesUploadLicense_Info">Loading licence information...</div>' +
            '<div class="form-field"><label for="BZmultifilesUploadLicense_Key">License Key</label><input type="text" id="BZmultifilesUploadLicense_Key" /> ' +
            '<button type="button" id="BZmultifilesUploadLicense_Validate">Validate</button></div>' +
            '<div class="bzmfu-license-result" id="BZmultifilesUploadLicense_Result"></div>';
        var info = document.getElementById('BZmultifilesUploadLicense_Info');
        var result = document.getElementById('BZmultifilesUploadLicense_Result');

        post('getLicensingInfo').then(function (text) {
            var licence = JSON.parse(text);
            var entries = Object.keys(licence.Information || {}).map(function (k) { return k + ': ' + licence.Information[k]; });
            info.textContent = 'Licence available: ' + (licence.LicenseAvailable ? 'yes' : 'no') + '. ' +
                (entries.length ? entries.join('; ') : 'No additional licence information.');
        }).catch(function (err) { info.textContent = 'Licence information could not be read: ' + err.message; });

        document.getElementById('BZmultifilesUploadLicense_Validate').addEventListener('click', function () {
            var key = document.getElementById('BZmultifilesUploadLicense_Key').value;
            post('validateLicenseKey', { licenseKey: key }).then(function (answer) {
                result.className = 'bzmfu-license-result ' + answer;
                result.textContent = answer === 'valid' ? 'The licence key is valid.' : 'The licence key is invalid.';
            }).catch(function (err) { result.textContent = 'The key could not be checked: ' + err.message; });
        });
    }

    if (document.readyState === 'loading') { document.addEventListener('DOMContentLoaded', start); } else { start(); }
})();
