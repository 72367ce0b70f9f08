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
