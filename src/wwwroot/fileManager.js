// Browser helpers of the file manager module.

/** Puts the text on the clipboard; false when the browser refuses. */
export async function copyToClipboard(text) {
    try {
        await navigator.clipboard.writeText(text);
        return true;
    } catch {
        return false;
    }
}
