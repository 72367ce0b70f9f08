// Page helpers the components call through IJSRuntime (the canvas and zone interop lives elsewhere).

// Saves a DotNetStreamReference as a file download in the browser.
window.downloadFileFromStream = async (fileName, streamRef) => {
    const blob = new Blob([await streamRef.arrayBuffer()]);
    const url = URL.createObjectURL(blob);
    const a = document.createElement('a');
    a.href = url;
    a.download = fileName ?? '';
    a.click();
    a.remove();
    URL.revokeObjectURL(url);
};

// Focuses the element the CSS selector names (e.g. "#fieldname"), if it is on the page.
window.focusInputFromBlazor = (selector) => {
    const el = document.querySelector(selector);
    if (el) {
        el.focus();
    }
};

// Scrolls an element (an ElementReference) to its last line.
window.scrollToBottom = (el) => {
    if (el) {
        el.scrollTop = el.scrollHeight;
    }
};

function scrollFirstIntoView(selector) {
    const el = document.querySelector(selector);
    if (el) {
        el.scrollIntoView({ block: 'nearest' });
    }
}

window.scrollActiveDocIntoView = () => scrollFirstIntoView('.treeview-doc-active');
window.scrollToSelectedItem = () => scrollFirstIntoView('.treeview-doc-active, .selected-item');
window.scrollActiveSearchResultIntoView = () => scrollFirstIntoView('.sr-selected');
window.scrollActiveZoneIntoView = () => scrollFirstIntoView('.zonesview .k-state-selected, .zonesview .k-selected');

// The zone selection page's comment bubble: placed at the top left of the page image, then shown.
window.positionPageCommentBubble = () => {
    const bubble = document.querySelector('.pagecommentbubble');
    const box = document.getElementById('canvascontainer')?.getBoundingClientRect();
    if (!bubble) {
        return;
    }
    if (box) {
        bubble.style.top = (box.top + 16) + 'px';
        bubble.style.left = (box.left + 16) + 'px';
    }
    bubble.classList.add('positioned');
    bubble.style.visibility = 'visible';
};

// Lets a dialog window (selector) be dragged by its header.
window.makeDialogDraggable = (selector) => {
    const dialog = document.querySelector(selector);
    const header = dialog?.querySelector('.windowheader');
    header?.addEventListener('mousedown', (down) => {
        const start = { x: down.clientX - dialog.offsetLeft, y: down.clientY - dialog.offsetTop };
        const move = (e) => Object.assign(dialog.style, { left: (e.clientX - start.x) + 'px', top: (e.clientY - start.y) + 'px' });
        document.addEventListener('mousemove', move);
        document.addEventListener('mouseup', () => document.removeEventListener('mousemove', move), { once: true });
    });
};
