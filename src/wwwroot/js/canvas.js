// Page image canvas of the batch screens: draws the page image and its zones, zooms and pans, and reports a box
// drawn with the mouse (HandleZoneSelection, in image pixels) and shortcut keys (HandleKeyDown) to the page's
// .NET helper. The canvas is the first <canvas> inside #canvascontainer.

(function () {
    const state = { ref: null, canvas: null, image: null, zones: null, scale: 1, x: 0, y: 0, drag: null, onKey: null };
    const modes = { textSelection: 5, fixedSelection: 6 };
    const colors = { green: '#00a000', r: '#e00000', g: '#39da8a', b: '#5a8dee', o: '#ff9f43', sr: '#ff9f43', srg: '#00a000' };

    function container() {
        return document.getElementById('canvascontainer');
    }

    function toImage(e) {
        const rect = state.canvas.getBoundingClientRect();
        return { x: (e.clientX - rect.left - state.x) / state.scale, y: (e.clientY - rect.top - state.y) / state.scale };
    }

    // Zoom modes as ZoomingModes numbers: 3 the whole page, 4 the page width; others keep the zoom.
    function fit(mode) {
        if (!state.canvas || !state.image) {
            return;
        }
        const w = state.canvas.width, h = state.canvas.height, iw = state.image.width, ih = state.image.height;
        if (mode === 4) {
            state.scale = w / iw;
        } else if (mode === 3 || mode === undefined || !state.scale) {
            state.scale = Math.min(w / iw, h / ih);
        }
        state.x = (w - iw * state.scale) / 2;
        state.y = mode === 4 ? 0 : (h - ih * state.scale) / 2;
    }

    function zoomAt(factor, cx, cy) {
        cx = cx ?? state.canvas.width / 2;
        cy = cy ?? state.canvas.height / 2;
        state.x = cx - (cx - state.x) * factor;
        state.y = cy - (cy - state.y) * factor;
        state.scale *= factor;
        render();
    }

    function render() {
        const c = state.canvas;
        if (!c) {
            return;
        }
        const ctx = c.getContext('2d');
        ctx.setTransform(1, 0, 0, 1, 0, 0);
        ctx.clearRect(0, 0, c.width, c.height);
        ctx.setTransform(state.scale, 0, 0, state.scale, state.x, state.y);
        if (state.image) {
            ctx.drawImage(state.image, 0, 0);
        }
        const zones = state.zones?.zones ?? [];
        ctx.lineWidth = 2 / state.scale;
        ctx.font = (12 / state.scale) + 'px sans-serif';
        for (const z of zones) {
            const color = colors[z.color] ?? z.color;
            ctx.strokeStyle = color;
            ctx.fillStyle = color + (state.zones.isHighContrast ? '66' : '22');
            ctx.fillRect(z.x, z.y, z.width, z.height);
            ctx.strokeRect(z.x, z.y, z.width, z.height);
            if (z.header) {
                ctx.fillStyle = color;
                ctx.fillText(z.header, z.x, z.y - 3 / state.scale);
            }
        }
        if (state.drag && state.drag.select) {
            const d = state.drag;
            ctx.strokeStyle = '#5a8dee';
            ctx.strokeRect(d.start.x, d.start.y, d.end.x - d.start.x, d.end.y - d.start.y);
        }
    }

    // Zones the page lets move (no isZoneMoveLocked): the topmost zone under the point, in image pixels.
    function zoneAt(p) {
        const zones = state.zones && !state.zones.isZoneMoveLocked ? (state.zones.zones ?? []) : [];
        return zones.slice().reverse().find(z => p.x >= z.x && p.x <= z.x + z.width && p.y >= z.y && p.y <= z.y + z.height);
    }

    // A click on a zone selects it (Ctrl adds it); dragging a selected zone moves it, or resizes it from its lower
    // right corner.
    function zoneDown(e, p) {
        const zone = e.button === 0 ? zoneAt(p) : null;
        if (!zone) {
            return false;
        }
        if ((zone.color === 'green' || zone.color === 'srg') && !e.ctrlKey) {
            const grip = 8 / state.scale;
            state.drag = { zone: zone, resize: p.x > zone.x + zone.width - grip && p.y > zone.y + zone.height - grip, start: p, box: Object.assign({}, zone) };
        } else {
            state.ref?.invokeMethodAsync('UpdateSelectedZones', [zone.id], [], !e.ctrlKey);
        }
        return true;
    }

    function zoneMove(d, p) {
        const dx = p.x - d.start.x, dy = p.y - d.start.y;
        if (d.resize) {
            d.zone.width = Math.max(1, d.box.width + dx);
            d.zone.height = Math.max(1, d.box.height + dy);
        } else {
            d.zone.x = d.box.x + dx;
            d.zone.y = d.box.y + dy;
        }
        d.moved = true;
    }

    function mouseDown(e) {
        if (zoneDown(e, toImage(e))) {
            return;
        }
        const select = (state.zones?.isModeSelection ?? true) && e.button === 0;
        state.drag = { select: select, start: toImage(e), end: toImage(e), px: e.clientX, py: e.clientY };
    }

    function mouseMove(e) {
        const d = state.drag;
        if (!d) {
            return;
        }
        if (d.zone) {
            zoneMove(d, toImage(e));
        } else if (d.select) {
            d.end = toImage(e);
        } else {
            state.x += e.clientX - d.px;
            state.y += e.clientY - d.py;
            d.px = e.clientX;
            d.py = e.clientY;
        }
        render();
    }

    function mouseUp(e) {
        const d = state.drag;
        state.drag = null;
        if (d && d.zone && d.moved && state.ref) {
            state.ref.invokeMethodAsync('UpdateZoneModified', d.zone.id, d.zone.x, d.zone.y, d.zone.width, d.zone.height);
        } else if (d && d.select && state.ref && state.image) {
            d.end = toImage(e);
            // Shift draws a free box (no words); a click (no size) picks the word under the point.
            state.ref.invokeMethodAsync('HandleZoneSelection', d.start.x, d.start.y, d.end.x - d.start.x, d.end.y - d.start.y,
                e.shiftKey ? modes.fixedSelection : modes.textSelection);
        }
        render();
    }

    function wheel(e) {
        if (e.ctrlKey) {
            e.preventDefault();
            const rect = state.canvas.getBoundingClientRect();
            zoomAt(e.deltaY < 0 ? 1.1 : 1 / 1.1, e.clientX - rect.left, e.clientY - rect.top);
        } else {
            state.y -= e.deltaY;
            render();
        }
    }

    function resize() {
        const box = container();
        if (state.canvas && box) {
            state.canvas.width = box.clientWidth;
            state.canvas.height = box.clientHeight;
        }
        render();
    }

    // Keys typed outside the input fields go to the page (Enter, Escape and letter shortcuts).
    window.LoadEvents = (name, dotnetRef) => {
        state.ref = dotnetRef;
        if (state.onKey) {
            document.removeEventListener('keydown', state.onKey);
        }
        state.onKey = (e) => {
            const tag = e.target?.tagName;
            if (tag === 'INPUT' || tag === 'TEXTAREA' || tag === 'SELECT' || !state.ref) {
                return;
            }
            state.ref.invokeMethodAsync('HandleKeyDown', e.keyCode);
        };
        document.addEventListener('keydown', state.onKey);
        return name;
    };

    window.initializeCanvas = (dotnetRef) => {
        state.ref = dotnetRef ?? state.ref;
        state.canvas = container()?.querySelector('canvas');
        if (!state.canvas) {
            return 'no canvas';
        }
        state.canvas.addEventListener('mousedown', mouseDown);
        state.canvas.addEventListener('mousemove', mouseMove);
        state.canvas.addEventListener('mouseup', mouseUp);
        state.canvas.addEventListener('wheel', wheel, { passive: false });
        state.canvas.addEventListener('dblclick', (e) => {
            const zone = zoneAt(toImage(e));
            if (zone && state.ref) {
                state.ref.invokeMethodAsync('ZoneDoubleClick', zone.id);
            }
        });
        window.addEventListener('resize', resize);
        resize();
        return 'ok';
    };

    window.refreshCanvasImage = (dataUrl, width, height, zoomMode) => {
        const image = new Image();
        image.onload = () => {
            state.image = image;
            fit(zoomMode);
            render();
        };
        image.src = dataUrl;
    };

    window.refreshCanvasZones = (zones) => {
        state.zones = zones;
        render();
    };

    window.refreshCanvasSize = () => {
        resize();
        fit(3);
        render();
    };

    window.renderCanvas = () => render();

    window.disposeCanvas = () => {
        if (state.onKey) {
            document.removeEventListener('keydown', state.onKey);
        }
        window.removeEventListener('resize', resize);
        Object.assign(state, { ref: null, canvas: null, image: null, zones: null, drag: null, onKey: null });
    };

    window.canvasFunctions = {
        zoomIn: () => zoomAt(1.25),
        zoomOut: () => zoomAt(0.8),
        zoomFullPage: () => { fit(3); render(); },
        zoomPageWidth: () => { fit(4); render(); },
        // Page width, scrolled so the selected (green) zone is in view.
        zoomPageWidthToZone: () => {
            const zone = (state.zones?.zones ?? []).find(z => z.color === 'green');
            if (!zone || !state.canvas) {
                return;
            }
            fit(4);
            state.y = state.canvas.height / 3 - zone.y * state.scale;
            render();
        },
        // Centres the active zone without changing the zoom.
        zoomFocus: () => {
            const zone = (state.zones?.zones ?? []).find(z => z.isActive) ?? (state.zones?.zones ?? []).find(z => z.color === 'green');
            if (!zone || !state.canvas) {
                return;
            }
            state.x = state.canvas.width / 2 - (zone.x + zone.width / 2) * state.scale;
            state.y = state.canvas.height / 2 - (zone.y + zone.height / 2) * state.scale;
            render();
        }
    };
})();
