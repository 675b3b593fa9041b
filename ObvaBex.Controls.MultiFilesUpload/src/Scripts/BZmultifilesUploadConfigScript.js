// Settings dialog: pick the SmartObject, its create method and the property mapping; the values are
// kept as <Properties><Property Name="..." Value="..." /></Properties> in propertyConfig_propertiesXml.
(function () {
    'use strict';
    var prefix = 'BZmultifilesUploadConfig_';
    var lists = {
        AssociationMethod: 'ddListAssociationMethod', IdProperty: 'ddListKeyPropertyName', FileNameProperty: 'ddListFileNamePropertyName',
        FileSizeProperty: 'ddListFileSizePropertyName', FileContentProperty: 'ddListFileContentPropertyName', GroupKeyProperty: 'ddListGroupKeyPropertyName'
    };

    function el(id) { return document.getElementById(id); }

    // The SmartObjects the designer offers: [{ name, methods: [{ name, type }], properties: [{ name, type }] }].
    function catalogue() { return (window.K2StandIn && window.K2StandIn.smartObjects) || []; }

    function read(box) {
        var values = {};
        if (!box.value) { return values; }
        var doc = new DOMParser().parseFromString(box.value, 'application/xml');
        Array.prototype.forEach.call(doc.getElementsByTagName('Property'), function (p) { values[p.getAttribute('Name')] = p.getAttribute('Value') || ''; });
        return values;
    }

    function write(box, values) {
        var esc = function (s) { return String(s).replace(/&/g, '&amp;').replace(/"/g, '&quot;').replace(/</g, '&lt;').replace(/>/g, '&gt;'); };
        box.value = '<Properties>' + Object.keys(values).map(function (k) {
            return '<Property Name="' + esc(k) + '" Value="' + esc(values[k]) + '" />';
        }).join('') + '</Properties>';
    }

    function fill(select, names, value) {
        select.innerHTML = '';
        [''].concat(names).forEach(function (n) {
            var option = document.createElement('option');
            option.value = n;
            option.textContent = n || '(none)';
            option.selected = n === value;
            select.appendChild(option);
        });
    }

    function start() {
        var box = el('propertyConfig_propertiesXml');
        var soBox = el(prefix + 'SOTextBox');
        if (!box || !soBox) { return; }
        var values = read(box);

        function show(name) {
            var so = catalogue().filter(function (s) { return s.name === name; })[0] || { methods: [], properties: [] };
            soBox.value = name || '';
            Object.keys(lists).forEach(function (key) {
                var names = key === 'AssociationMethod'
                    ? so.methods.filter(function (m) { return m.type === 'create'; }).map(function (m) { return m.name; })
                    : so.properties.map(function (p) { return p.name; });
                fill(el(prefix + lists[key]), names, values[key]);
            });
        }

        function keep() {
            values.AssociationSO = soBox.value;
            Object.keys(lists).forEach(function (key) { values[key] = el(prefix + lists[key]).value; });
            write(box, values);
        }

        Object.keys(lists).forEach(function (key) { el(prefix + lists[key]).addEventListener('change', keep); });

        el(prefix + 'SOButton').addEventListener('click', function () {
            var panel = el(prefix + 'DisplayTemplatePanel');
            var picker = document.createElement('ul');
            picker.className = 'bzmfu-picker';
            catalogue().forEach(function (so) {
                var item = document.createElement('li');
                item.textContent = so.name;
                item.addEventListener('click', function () {
                    if (so.name !== values.AssociationSO) { Object.keys(lists).forEach(function (key) { values[key] = ''; }); }
                    show(so.name);
                    keep();
                    panel.innerHTML = '';
                });
                picker.appendChild(item);
            });
            panel.innerHTML = '';
            panel.appendChild(picker);
        });

        show(values.AssociationSO);
    }

    if (document.readyState === 'loading') { document.addEventListener('DOMContentLoaded', start); } else { start(); }
})();
