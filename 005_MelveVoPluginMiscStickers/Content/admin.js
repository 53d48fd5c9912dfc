// The stickers' admin grids: rows loaded from a JSON endpoint, one cell per column.
function stickerGrid(tableId, url, params, columns) {
    var body = new URLSearchParams(Object.assign({ start: '0', length: '100' }, params));
    fetch(url, { method: 'POST', body: body })
        .then(function (response) { return response.json(); })
        .then(function (result) {
            var tbody = document.querySelector('#' + tableId + ' tbody');
            tbody.innerHTML = '';
            (result.data || []).forEach(function (row) {
                var tr = document.createElement('tr');
                columns.forEach(function (column) {
                    var td = document.createElement('td');
                    var value = typeof column === 'function' ? column(row) : row[column];
                    if (value instanceof Node) td.appendChild(value); else td.textContent = value;
                    tr.appendChild(td);
                });
                tbody.appendChild(tr);
            });
        });
}

function stickerLink(text, href, post) {
    var a = document.createElement('a');
    a.textContent = text;
    a.href = href;
    if (post)
        a.onclick = function () { fetch(href, { method: 'POST' }).then(function () { location.reload(); }); return false; };
    return a;
}

function stickerCheckbox(name, value) {
    var input = document.createElement('input');
    input.type = 'checkbox';
    input.name = name;
    input.value = value;
    return input;
}

// A popup that has saved: refresh the page that opened it and close.
function stickerPopupDone() {
    if (window.opener) window.opener.location.reload();
    window.close();
}
