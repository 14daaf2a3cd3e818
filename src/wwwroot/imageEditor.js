// The image editor behind ImageEditorInterop: one Cropper.js editor per id, with filters shown on
// the preview and an undo/redo history of the editor's own actions.
import Cropper from './lib/cropperjs/cropper.esm.js';

const editors = new Map();
let lastId = 0;

export async function init(image) {
    const id = `image-editor-${++lastId}`;
    const cropper = await new Promise(resolve => {
        const instance = new Cropper(image, {
            viewMode: 1,
            autoCrop: false,
            background: false,
            ready: () => resolve(instance)
        });
    });
    editors.set(id, {
        cropper,
        ratio: NaN,
        filters: { brightness: 0, contrast: 0, saturation: 0, grayscale: false, sepia: false },
        undo: [],
        redo: []
    });
    return id;
}

export const canUndo = id => editors.get(id)?.undo.length > 0;
export const canRedo = id => editors.get(id)?.redo.length > 0;

export function rotate(id, degrees) {
    record(id, e => e.cropper.rotate(degrees));
}

export function flipX(id) {
    record(id, e => e.cropper.scaleX(-e.cropper.getData().scaleX));
}

export function flipY(id) {
    record(id, e => e.cropper.scaleY(-e.cropper.getData().scaleY));
}

export function zoom(id, ratio) {
    editors.get(id)?.cropper.zoom(ratio);
}

/** Shows or hides the crop box; true when it now shows. */
export function toggleCropBox(id) {
    const cropper = editors.get(id)?.cropper;
    if (!cropper) return false;
    if (cropper.cropped) cropper.clear(); else cropper.crop();
    return cropper.cropped;
}

/** Width divided by height; null or NaN frees the ratio. */
export function setAspectRatio(id, ratio) {
    record(id, e => {
        e.ratio = ratio ?? NaN;
        e.cropper.setAspectRatio(e.ratio);
    });
}

/** Back to the image as loaded, filters too. */
export function reset(id) {
    record(id, e => {
        e.cropper.reset();
        e.cropper.setData({ rotate: 0, scaleX: 1, scaleY: 1 });
        e.ratio = NaN;
        e.cropper.setAspectRatio(NaN);
        e.filters = { brightness: 0, contrast: 0, saturation: 0, grayscale: false, sepia: false };
        showFilters(e);
    });
}

/** brightness, contrast, saturation (-100..100, 0 neutral), grayscale or sepia (on/off). */
export function applyFilter(id, name, value) {
    const editor = editors.get(id);
    if (!editor || !(name in editor.filters) || editor.filters[name] === value) return;
    record(id, e => {
        e.filters[name] = value;
        showFilters(e);
    });
}

export function undo(id) {
    const editor = editors.get(id);
    if (!editor?.undo.length) return;
    editor.redo.push(snapshot(editor));
    restore(editor, editor.undo.pop());
}

export function redo(id) {
    const editor = editors.get(id);
    if (!editor?.redo.length) return;
    editor.undo.push(snapshot(editor));
    restore(editor, editor.redo.pop());
}

/** The cropped area (the whole image without a crop box), filters applied, as a data URL. */
export function getCroppedDataUrl(id, format, quality) {
    const editor = editors.get(id);
    const source = editor.cropper.getCroppedCanvas();
    const canvas = document.createElement('canvas');
    canvas.width = source.width;
    canvas.height = source.height;
    const context = canvas.getContext('2d');
    if (format === 'image/jpeg') {
        context.fillStyle = '#fff';
        context.fillRect(0, 0, canvas.width, canvas.height);
    }
    context.filter = cssFilter(editor.filters);
    context.drawImage(source, 0, 0);
    return canvas.toDataURL(format, quality);
}

export function destroy(id) {
    editors.get(id)?.cropper.destroy();
    editors.delete(id);
}

function record(id, action) {
    const editor = editors.get(id);
    if (!editor) return;
    editor.undo.push(snapshot(editor));
    editor.redo = [];
    action(editor);
}

function snapshot(editor) {
    const { rotate, scaleX, scaleY } = editor.cropper.getData();
    return { rotate, scaleX, scaleY, ratio: editor.ratio, filters: { ...editor.filters } };
}

function restore(editor, state) {
    editor.cropper.setData({ rotate: state.rotate, scaleX: state.scaleX, scaleY: state.scaleY });
    editor.ratio = state.ratio;
    editor.cropper.setAspectRatio(state.ratio);
    editor.filters = { ...state.filters };
    showFilters(editor);
}

function showFilters(editor) {
    const filter = cssFilter(editor.filters);
    editor.cropper.cropper.querySelectorAll('img').forEach(img => img.style.filter = filter);
}

function cssFilter(f) {
    return `brightness(${1 + f.brightness / 100}) contrast(${1 + f.contrast / 100}) saturate(${1 + f.saturation / 100})`
        + (f.grayscale ? ' grayscale(1)' : '') + (f.sepia ? ' sepia(1)' : '');
}
