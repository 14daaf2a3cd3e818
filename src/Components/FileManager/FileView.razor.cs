/*
 * Renders the contents held in a FileManagerState as an icon grid, a compact list or a sortable
 * details table, building the render tree by hand. BuildRenderTree picks the layout from
 * State.ViewMode. The three layout methods share helpers that attach click, double-click,
 * context-menu and drag handlers and that draw icons, names and the temporary chip. Those handlers
 * change the selection sets, rename flags and sort fields on the shared State object in place,
 * then raise the matching EventCallback so the parent can act. OnParametersSet seeds the rename
 * text, and FinishRename or Escape ends the rename, with a local text field standing between the
 * input and State.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using ValdeRa.ZalnoLor.FileManager.Blazor.Public.Services;
using ValdeRa.ZalnoLor.FileManager.FileFolders;
using ValdeRa.ZalnoLor.FileManager.FileItems;
using ValdeRa.ZalnoLor.FileManager.FileTypes;
using ValdeRa.VelneNix.Components;
using ValdeRa.VelneNix.Components.Common;
using ValdeRa.VelneNix.Components.Feedback;
using System.Linq;
using System.Threading.Tasks;

namespace ValdeRa.ZalnoLor.FileManager.Blazor.Components.FileManager;

/// <summary>
/// Main file view component - displays files and folders in icons/details view
/// </summary>
public class FileView : FileManagerComponentBase
{
    /// <summary>
    /// Shared with the parent by reference: the handlers below change its selection sets, rename
    /// flags and sort fields in place, so the parent sees those changes without any copying. The
    /// default instance keeps State from being null when no value is supplied.
    /// </summary>
    [Parameter]
    public FileManagerState State { get; set; } = new();

    [Parameter]
    public EventCallback<FolderTreeNodeDto> OnFolderOpen { get; set; }

    [Parameter]
    public EventCallback<FileItemDto> OnFileOpen { get; set; }

    /// <summary>
    /// Receives the very HashSet instances held by State, not copies, so a receiver that changes
    /// them also changes the view's selection.
    /// </summary>
    [Parameter]
    public EventCallback<(HashSet<Guid> Files, HashSet<Guid> Folders)> OnSelectionChanged { get; set; }

    /// <summary>
    /// X and Y are MouseEventArgs.ClientX and ClientY, which are viewport coordinates. Both ids are
    /// null for a background right-click, and at most one of them is set for an item.
    /// </summary>
    [Parameter]
    public EventCallback<(double X, double Y, Guid? FileId, Guid? FolderId)> OnContextMenu { get; set; }

    /// <summary>
    /// Raised only by FinishRename and only with non-blank text; IsFolder tells the receiver which
    /// kind of item the id names.
    /// </summary>
    [Parameter]
    public EventCallback<(Guid Id, string Name, bool IsFolder)> OnRename { get; set; }

    /// <summary>
    /// Raised when selected items are dropped on a folder in an icon layout, the only layouts that
    /// make folders drop targets.
    /// </summary>
    [Parameter]
    public EventCallback<DragDropEventArgs> OnDrop { get; set; }

    /// <summary>
    /// Raised after SortBy has already written the new SortField and SortDescending into State.
    /// </summary>
    [Parameter]
    public EventCallback OnSortChanged { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // The root's class comes from the view mode: FileViewMode.Details gives "fm-file-view
        // fm-view-details" and LargeIcons gives "fm-view-largeicons". Item handlers stop
        // propagation, so the root's own click and context-menu handlers fire only for empty
        // background.
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "fm-file-view fm-view-" + State.ViewMode.ToString().ToLower());
        builder.AddAttribute(2, "oncontextmenu", EventCallback.Factory.Create<MouseEventArgs>(this, HandleBackgroundContextMenu));
        // Stops the browser's own menu on a background right-click, so the menu raised through
        // OnContextMenu is the only one shown.
        builder.AddEventPreventDefaultAttribute(3, "oncontextmenu", true);
        builder.AddAttribute(4, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleBackgroundClick));

        // A null Contents counts as empty. This also keeps the layout methods, which read
        // State.Contents without a null check, from running on null.
        if (State.Contents == null || (!State.Contents.Folders.Any() && !State.Contents.Files.Any()))
        {
            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", "fm-empty-folder");
            builder.OpenComponent<SbIcon>(7);
            builder.AddComponentParameter(8, "Name", "folder-open");
            builder.AddComponentParameter(9, "Size", SbSize.ExtraLarge);
            builder.AddComponentParameter(10, "Class", "text-muted");
            builder.CloseComponent();
            builder.AddMarkupContent(11, "\n");
            builder.AddMarkupContent(12, "<p class=\"text-muted mt-3\">This folder is empty</p>");
            builder.CloseElement();
        }
        else
        {
            // There is no default branch: a view mode outside these five renders only the empty
            // wrapper div.
            switch (State.ViewMode)
            {
                case FileViewMode.LargeIcons:
                case FileViewMode.SmallIcons:
                case FileViewMode.Tiles:
                    RenderIconGrid(builder);
                    break;
                case FileViewMode.List:
                    RenderListView(builder);
                    break;
                case FileViewMode.Details:
                    RenderDetailsTable(builder);
                    break;
            }
        }

        builder.CloseElement();
    }

    // Icons / tiles layout
    private void RenderIconGrid(RenderTreeBuilder builder)
    {
        // Each layout method keeps its own band of literal sequence numbers: the 20s to 70s here,
        // the 100s for the list, the 200s for the table and the 500s for shared helpers. Blazor's
        // diff matches frames by these numbers, so they must stay constants, and every item in a
        // loop reuses the same numbers.
        builder.OpenElement(20, "div");
        builder.AddAttribute(21, "class", "fm-icon-grid");

        foreach (var folder in State.Contents.Folders)
        {
            builder.OpenElement(22, "div");
            // Selection is read from State on every render, so changing the sets and re-rendering
            // is enough to move the highlight.
            builder.AddAttribute(23, "class", "fm-item fm-folder " + (IsFolderSelected(folder) ? "selected" : ""));
            // Only this icon layout passes true, so only here are folders draggable and drop
            // targets.
            AddFolderEvents(builder, folder, true);

            builder.OpenElement(24, "div");
            builder.AddAttribute(25, "class", "fm-item-icon");
            RenderFolderIcon(builder, folder);
            builder.CloseElement();
            builder.AddMarkupContent(26, "\n");

            builder.OpenElement(27, "div");
            builder.AddAttribute(28, "class", "fm-item-name");
            builder.AddAttribute(29, "title", folder.Name);
            // The inline input replaces the name only in this layout. The list and details layouts
            // always show the plain name, even while an item is being renamed.
            if (State.IsRenaming && State.RenamingItemId == folder.Id)
            {
                builder.OpenElement(30, "input");
                builder.AddAttribute(31, "type", "text");
                builder.AddAttribute(32, "class", "fm-rename-input");
                // onblur and Enter both call FinishRename. The first of them ends the rename, so a
                // blur that fires after Enter raises no second OnRename.
                builder.AddAttribute(33, "onblur", EventCallback.Factory.Create<FocusEventArgs>(this, () => FinishRename(folder.Id.Value, true)));
                builder.AddAttribute(34, "onkeyup", EventCallback.Factory.Create<KeyboardEventArgs>(this, e => HandleRenameKeyUp(e, folder.Id.Value, true)));
                builder.AddAttribute(35, "autofocus");
                // value and onchange form a manual two-way binding to _renameText rather than to
                // the item. SetUpdatesAttributeName tells the renderer that the binder updates
                // value, so the field and the input stay in step. onchange fires when the browser
                // commits the value, not on each keystroke.
                builder.AddAttribute(36, "value", BindConverter.FormatValue(_renameText));
                builder.AddAttribute(37, "onchange", EventCallback.Factory.CreateBinder(this, value => _renameText = value, _renameText));
                builder.SetUpdatesAttributeName("value");
                builder.CloseElement();
            }
            else
            {
                // Structure folders may show text other than folder.Name here, while the title
                // attribute above always shows the raw Name.
                builder.AddContent(38, GetFolderDisplayName(folder));
            }
            builder.CloseElement();

            // Tiles show a count only for folders holding at least one file, so FileCount 12
            // renders "12 files" and a count of 0 renders nothing.
            if (State.ViewMode == FileViewMode.Tiles && folder.FileCount > 0)
            {
                builder.OpenElement(39, "div");
                builder.AddAttribute(40, "class", "fm-item-details");
                builder.AddContent(41, folder.FileCount);
                builder.AddContent(42, " files");
                builder.CloseElement();
            }

            builder.CloseElement();
        }

        foreach (var file in State.Contents.Files)
        {
            builder.OpenElement(50, "div");
            builder.AddAttribute(51, "class", "fm-item fm-file " + (IsFileSelected(file) ? "selected" : ""));
            AddFileEvents(builder, file, true);

            builder.OpenElement(52, "div");
            builder.AddAttribute(53, "class", "fm-item-icon");
            // A thumbnail is drawn only for images that have a thumbnail blob name. Every other
            // file, including an image without one, falls back to an icon.
            if (file.FileType == FileType.Image && !string.IsNullOrEmpty(file.ThumbnailBlobName))
            {
                builder.OpenElement(54, "img");
                builder.AddAttribute(55, "src", GetThumbnailUrl(file));
                builder.AddAttribute(56, "alt", file.Alt);
                builder.AddAttribute(57, "class", "fm-thumbnail");
                builder.CloseElement();
            }
            else
            {
                builder.OpenComponent<SbIcon>(58);
                builder.AddComponentParameter(59, "Name", GetFileIconName(file));
                builder.CloseComponent();
            }
            builder.CloseElement();
            builder.AddMarkupContent(60, "\n");

            builder.OpenElement(61, "div");
            builder.AddAttribute(62, "class", "fm-item-name");
            builder.AddAttribute(63, "title", GetFileDisplayName(file));
            if (State.IsRenaming && State.RenamingItemId == file.Id)
            {
                builder.OpenElement(64, "input");
                builder.AddAttribute(65, "type", "text");
                builder.AddAttribute(66, "class", "fm-rename-input");
                builder.AddAttribute(67, "onblur", EventCallback.Factory.Create<FocusEventArgs>(this, () => FinishRename(file.Id, false)));
                builder.AddAttribute(68, "onkeyup", EventCallback.Factory.Create<KeyboardEventArgs>(this, e => HandleRenameKeyUp(e, file.Id, false)));
                builder.AddAttribute(69, "autofocus");
                builder.AddAttribute(70, "value", BindConverter.FormatValue(_renameText));
                builder.AddAttribute(71, "onchange", EventCallback.Factory.CreateBinder(this, value => _renameText = value, _renameText));
                builder.SetUpdatesAttributeName("value");
                builder.CloseElement();
            }
            else
            {
                builder.AddContent(72, GetFileDisplayName(file));
                // The temporary chip follows the name with a margin and appears only outside
                // rename mode.
                if (file.IsTemp)
                    RenderTemporaryChip(builder, true);
            }
            builder.CloseElement();

            // Unlike folders, files in Tiles always show their size, zero bytes included ("0 B").
            if (State.ViewMode == FileViewMode.Tiles)
            {
                builder.OpenElement(73, "div");
                builder.AddAttribute(74, "class", "fm-item-details");
                builder.AddContent(75, FormatFileSize(file.Size));
                builder.CloseElement();
            }

            builder.CloseElement();
        }

        builder.CloseElement();
    }

    // Compact list layout
    private void RenderListView(RenderTreeBuilder builder)
    {
        builder.OpenElement(100, "div");
        builder.AddAttribute(101, "class", "fm-list-view");

        foreach (var folder in State.Contents.Folders)
        {
            builder.OpenElement(102, "div");
            builder.AddAttribute(103, "class", "fm-list-item fm-folder " + (IsFolderSelected(folder) ? "selected" : ""));
            // false: list rows respond to click, double-click and right-click, but they are never
            // dragged and never take a drop.
            AddFolderEvents(builder, folder, false);
            RenderFolderIcon(builder, folder);
            builder.AddMarkupContent(104, "\n");
            builder.OpenElement(105, "span");
            builder.AddAttribute(106, "class", "fm-list-name");
            builder.AddContent(107, GetFolderDisplayName(folder));
            builder.CloseElement();
            builder.CloseElement();
        }

        foreach (var file in State.Contents.Files)
        {
            builder.OpenElement(110, "div");
            builder.AddAttribute(111, "class", "fm-list-item fm-file " + (IsFileSelected(file) ? "selected" : ""));
            AddFileEvents(builder, file, false);
            builder.OpenComponent<SbIcon>(112);
            builder.AddComponentParameter(113, "Name", GetFileIconName(file));
            builder.CloseComponent();
            builder.AddMarkupContent(114, "\n");
            builder.OpenElement(115, "span");
            builder.AddAttribute(116, "class", "fm-list-name");
            builder.AddContent(117, GetFileDisplayName(file));
            builder.CloseElement();
            if (file.IsTemp)
                RenderTemporaryChip(builder, true);
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    // Sortable details table layout
    private void RenderDetailsTable(RenderTreeBuilder builder)
    {
        builder.OpenElement(200, "table");
        builder.AddAttribute(201, "class", "fm-details-table");

        builder.OpenElement(202, "thead");
        builder.OpenElement(203, "tr");
        // The icon column header has no label and no sort action.
        builder.AddMarkupContent(204, "<th class=\"fm-col-icon\"></th>\n");
        // The label shown and the sort field are separate values. "Date Modified" sorts by
        // CreationTime and also shows it. The field string is what SortBy stores and what
        // GetSortIndicator compares.
        RenderSortableHeader(builder, "fm-col-name", "Name", "Name");
        builder.AddMarkupContent(205, "\n");
        builder.OpenElement(206, "th");
        builder.AddAttribute(207, "class", "fm-col-status");
        // Status is the only header label passed through L; the other labels are fixed text.
        builder.AddContent(208, L["Status"].Value);
        builder.CloseElement();
        builder.AddMarkupContent(209, "\n");
        RenderSortableHeader(builder, "fm-col-date", "Date Modified", "CreationTime");
        builder.AddMarkupContent(210, "\n");
        RenderSortableHeader(builder, "fm-col-type", "Type", "FileType");
        builder.AddMarkupContent(211, "\n");
        RenderSortableHeader(builder, "fm-col-size", "Size", "Size");
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(212, "\n");

        builder.OpenElement(213, "tbody");

        foreach (var folder in State.Contents.Folders)
        {
            builder.OpenElement(214, "tr");
            builder.AddAttribute(215, "class", "fm-row fm-folder " + (IsFolderSelected(folder) ? "selected" : ""));
            AddFolderEvents(builder, folder, false);
            builder.OpenElement(216, "td");
            builder.AddAttribute(217, "class", "fm-col-icon");
            RenderFolderIcon(builder, folder);
            builder.CloseElement();
            builder.AddMarkupContent(218, "\n");
            builder.OpenElement(219, "td");
            builder.AddAttribute(220, "class", "fm-col-name");
            builder.AddContent(221, GetFolderDisplayName(folder));
            builder.CloseElement();
            builder.AddMarkupContent(222, "\n");
            // Folder rows use one fixed markup block: status, date and size are dashes, and the
            // type is the literal "Folder".
            builder.AddMarkupContent(223,
                "<td class=\"fm-col-status\">-</td>\n" +
                "<td class=\"fm-col-date\">-</td>\n" +
                "<td class=\"fm-col-type\">Folder</td>\n" +
                "<td class=\"fm-col-size\">-</td>");
            builder.CloseElement();
        }

        foreach (var file in State.Contents.Files)
        {
            builder.OpenElement(230, "tr");
            builder.AddAttribute(231, "class", "fm-row fm-file " + (IsFileSelected(file) ? "selected" : ""));
            AddFileEvents(builder, file, false);
            builder.OpenElement(232, "td");
            builder.AddAttribute(233, "class", "fm-col-icon");
            builder.OpenComponent<SbIcon>(234);
            builder.AddComponentParameter(235, "Name", GetFileIconName(file));
            builder.CloseComponent();
            builder.CloseElement();
            builder.AddMarkupContent(236, "\n");
            builder.OpenElement(237, "td");
            builder.AddAttribute(238, "class", "fm-col-name");
            builder.AddContent(239, GetFileDisplayName(file));
            builder.CloseElement();
            builder.AddMarkupContent(240, "\n");
            builder.OpenElement(241, "td");
            builder.AddAttribute(242, "class", "fm-col-status");
            // Non-temporary files get a muted dash. The chip here has no margin because it stands
            // alone in the cell.
            if (file.IsTemp)
                RenderTemporaryChip(builder, false);
            else
                builder.AddMarkupContent(243, "<span class=\"text-muted\">-</span>");
            builder.CloseElement();
            builder.AddMarkupContent(244, "\n");
            builder.OpenElement(245, "td");
            builder.AddAttribute(246, "class", "fm-col-date");
            // A fixed custom pattern with a 24-hour clock and minute precision; seconds are
            // dropped.
            builder.AddContent(247, file.CreationTime.ToString("yyyy-MM-dd HH:mm"));
            builder.CloseElement();
            builder.AddMarkupContent(248, "\n");
            builder.OpenElement(249, "td");
            builder.AddAttribute(250, "class", "fm-col-type");
            builder.AddContent(251, GetFileType(file));
            builder.CloseElement();
            builder.AddMarkupContent(252, "\n");
            builder.OpenElement(253, "td");
            builder.AddAttribute(254, "class", "fm-col-size");
            builder.AddContent(255, FormatFileSize(file.Size));
            builder.CloseElement();
            builder.CloseElement();
        }

        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Builds a clickable th whose text is the label, a space and then the field's indicator, for
    /// example "Size " followed by " ↑" when Size is sorted ascending.
    /// </summary>
    private void RenderSortableHeader(RenderTreeBuilder builder, string cssClass, string label, string field)
    {
        builder.OpenElement(500, "th");
        builder.AddAttribute(501, "class", cssClass);
        builder.AddAttribute(502, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SortBy(field)));
        builder.AddContent(503, label + " ");
        builder.AddContent(504, GetSortIndicator(field));
        builder.CloseElement();
    }

    /// <summary>
    /// Folder handlers pass the id as folderId with a null fileId, so HandleItemClick and
    /// HandleContextMenu know which set to change.
    /// </summary>
    private void AddFolderEvents(RenderTreeBuilder builder, FolderTreeNodeDto folder, bool draggable)
    {
        builder.AddAttribute(510, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, e => HandleItemClick(e, null, folder.Id)));
        // Without this, the click would bubble up to the root's onclick, and HandleBackgroundClick
        // would clear the selection just made.
        builder.AddEventStopPropagationAttribute(511, "onclick", true);
        // Double-click raises OnFolderOpen with the whole node. The two single clicks before it
        // have already gone through HandleItemClick.
        builder.AddAttribute(512, "ondblclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnFolderOpen.InvokeAsync(folder)));
        builder.AddAttribute(513, "oncontextmenu", EventCallback.Factory.Create<MouseEventArgs>(this, e => HandleContextMenu(e, null, folder.Id)));
        builder.AddEventPreventDefaultAttribute(514, "oncontextmenu", true);
        // Stopped so that the root's HandleBackgroundContextMenu does not also run and clear the
        // selection after an item right-click.
        builder.AddEventStopPropagationAttribute(515, "oncontextmenu", true);
        if (draggable)
        {
            builder.AddAttribute(516, "draggable", "true");
            builder.AddAttribute(517, "ondragstart", EventCallback.Factory.Create<DragEventArgs>(this, e => HandleDragStart(e, null, folder.Id)));
            // A folder accepts a drop only when dragover's default is prevented.
            builder.AddEventPreventDefaultAttribute(518, "ondragover", true);
            // The drop payload is read from State's selection, not from the drag event, so it
            // depends on HandleDragStart having added the dragged item.
            builder.AddAttribute(519, "ondrop", EventCallback.Factory.Create<DragEventArgs>(this, () => HandleDrop(folder)));
        }
    }

    /// <summary>
    /// Same wiring as for folders, keyed by fileId, but a file is only a drag source and never a
    /// drop target.
    /// </summary>
    private void AddFileEvents(RenderTreeBuilder builder, FileItemDto file, bool draggable)
    {
        builder.AddAttribute(520, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, e => HandleItemClick(e, file.Id, null)));
        builder.AddEventStopPropagationAttribute(521, "onclick", true);
        builder.AddAttribute(522, "ondblclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnFileOpen.InvokeAsync(file)));
        builder.AddAttribute(523, "oncontextmenu", EventCallback.Factory.Create<MouseEventArgs>(this, e => HandleContextMenu(e, file.Id, null)));
        builder.AddEventPreventDefaultAttribute(524, "oncontextmenu", true);
        builder.AddEventStopPropagationAttribute(525, "oncontextmenu", true);
        if (draggable)
        {
            builder.AddAttribute(526, "draggable", "true");
            builder.AddAttribute(527, "ondragstart", EventCallback.Factory.Create<DragEventArgs>(this, e => HandleDragStart(e, file.Id, null)));
        }
    }

    /// <summary>
    /// The colour from GetFolderIconStyle goes on the wrapping span; it is not passed to the icon
    /// component as a parameter.
    /// </summary>
    private void RenderFolderIcon(RenderTreeBuilder builder, FolderTreeNodeDto folder)
    {
        builder.OpenElement(530, "span");
        builder.AddAttribute(531, "style", GetFolderIconStyle(folder));
        builder.OpenComponent<SbIcon>(532);
        builder.AddComponentParameter(533, "Name", GetFolderIconName(folder));
        builder.CloseComponent();
        builder.CloseElement();
    }

    /// <summary>
    /// withMargin adds the "ms-1" class, used when the chip follows a name inline. The details
    /// table passes false.
    /// </summary>
    private void RenderTemporaryChip(RenderTreeBuilder builder, bool withMargin)
    {
        builder.OpenComponent<SbChip>(540);
        builder.AddComponentParameter(541, "Color", SbColor.Warning);
        builder.AddComponentParameter(542, "Size", SbSize.Small);
        if (withMargin)
            builder.AddComponentParameter(543, "Class", "ms-1");
        // ChildContent is given as a RenderFragment whose only frame is the text for the
        // "Temporary" key.
        builder.AddAttribute(544, "ChildContent", (RenderFragment)(chip => chip.AddContent(545, L["Temporary"].Value)));
        builder.CloseComponent();
    }

    private bool IsFileSelected(FileItemDto file) => State.SelectedFiles.Contains(file.Id);
    /// <summary>
    /// A folder with a null Id never shows as selected. Clicking it passes no ids, so a plain click
    /// on it only clears the selection.
    /// </summary>
    private bool IsFolderSelected(FolderTreeNodeDto folder) => folder.Id.HasValue && State.SelectedFolders.Contains(folder.Id.Value);

    // Display structure folders by their localized StructureKey name
    private string GetFolderDisplayName(FolderTreeNodeDto folder)
    {
        // Only Structure folders with a non-blank StructureKey are looked up. A key of "Reports"
        // builds "Structure:Reports:DisplayName".
        if (folder.Type == FolderTypeDto.Structure && !string.IsNullOrWhiteSpace(folder.StructureKey))
        {
            var key = $"Structure:{folder.StructureKey}:DisplayName";
            var localized = L[key].Value;
            // Fall back to raw name if key not found (returns the key itself)
            return (!string.IsNullOrWhiteSpace(localized) && localized != key) ? localized : folder.Name;
        }
        return folder.Name;
    }

    // Display file name (with fallback to original name)
    private static string GetFileDisplayName(FileItemDto file)
    {
        // A whitespace-only Name counts as missing. OriginalName is then returned as it is, even
        // when it is blank too.
        return !string.IsNullOrWhiteSpace(file.Name) ? file.Name : file.OriginalName;
    }

    // Local copy for two-way binding (avoids direct model mutation → infinite re-render loop)
    private string _renameText = "";
    /// <summary>
    /// Id whose rename text was last seeded. OnParametersSet compares against it, so re-renders
    /// during a single rename keep what the user typed.
    /// </summary>
    private Guid? _lastRenamingItemId = null;

    /// <summary>
    /// Called before each render that follows a parameter update, which is when the parent switches
    /// rename mode on. Seeding here means the input's first render already holds the current name.
    /// </summary>
    protected override void OnParametersSet()
    {
        // Only update local text when rename starts for a NEW item (not on every state render)
        if (State.IsRenaming && State.RenamingItemId != _lastRenamingItemId)
        {
            _lastRenamingItemId = State.RenamingItemId;
            // Files are searched first, then folders. A file seeds its display name, but a folder
            // seeds its raw Name, not the localized text shown for Structure folders. A null id,
            // or an id that matches neither, seeds an empty string.
            if (State.RenamingItemId.HasValue && State.Contents != null)
            {
                var file = State.Contents.Files?.FirstOrDefault(f => f.Id == State.RenamingItemId.Value);
                if (file != null)
                    _renameText = GetFileDisplayName(file);
                else
                    _renameText = State.Contents.Folders?.FirstOrDefault(f => f.Id == State.RenamingItemId.Value)?.Name ?? "";
            }
            else
            {
                _renameText = "";
            }
        }

        // Reset tracking when rename finishes
        if (!State.IsRenaming)
            _lastRenamingItemId = null;
    }

    /// <summary>
    /// Ctrl is checked before Shift, so Ctrl+Shift toggles. Shift adds only the clicked item and
    /// does not select a range. A plain click replaces the whole selection. For example, with files
    /// A and B selected, Ctrl-clicking B leaves {A}, and a plain click on C leaves {C}.
    /// </summary>
    private async Task HandleItemClick(MouseEventArgs e, Guid? fileId, Guid? folderId)
    {
        if (e.CtrlKey)
        {
            if (fileId.HasValue)
            {
                if (State.SelectedFiles.Contains(fileId.Value))
                    State.SelectedFiles.Remove(fileId.Value);
                else
                    State.SelectedFiles.Add(fileId.Value);
            }
            else if (folderId.HasValue)
            {
                if (State.SelectedFolders.Contains(folderId.Value))
                    State.SelectedFolders.Remove(folderId.Value);
                else
                    State.SelectedFolders.Add(folderId.Value);
            }
        }
        else if (e.ShiftKey)
        {
            if (fileId.HasValue)
                State.SelectedFiles.Add(fileId.Value);
            else if (folderId.HasValue)
                State.SelectedFolders.Add(folderId.Value);
        }
        else
        {
            State.ClearSelection();
            if (fileId.HasValue)
                State.SelectedFiles.Add(fileId.Value);
            else if (folderId.HasValue)
                State.SelectedFolders.Add(folderId.Value);
        }

        // Raised on every item click, including a Shift-click on an already selected item, which
        // changes nothing.
        await OnSelectionChanged.InvokeAsync((State.SelectedFiles, State.SelectedFolders));
    }

    /// <summary>
    /// Reached only by clicks that no item stopped, that is, clicks on empty space; it clears both
    /// sets before reporting them.
    /// </summary>
    private void HandleBackgroundClick(MouseEventArgs e)
    {
        State.ClearSelection();
        OnSelectionChanged.InvokeAsync((State.SelectedFiles, State.SelectedFolders));
    }

    /// <summary>
    /// Right-clicking an unselected item first makes it the only selection. Right-clicking one that
    /// is already selected keeps the whole selection, so the menu applies to every selected item.
    /// With A and B selected, right-clicking B keeps {A, B}; right-clicking C gives {C}.
    /// </summary>
    private async Task HandleContextMenu(MouseEventArgs e, Guid? fileId, Guid? folderId)
    {
        if (fileId.HasValue && !State.SelectedFiles.Contains(fileId.Value))
        {
            State.ClearSelection();
            State.SelectedFiles.Add(fileId.Value);
            await OnSelectionChanged.InvokeAsync((State.SelectedFiles, State.SelectedFolders));
        }
        else if (folderId.HasValue && !State.SelectedFolders.Contains(folderId.Value))
        {
            State.ClearSelection();
            State.SelectedFolders.Add(folderId.Value);
            await OnSelectionChanged.InvokeAsync((State.SelectedFiles, State.SelectedFolders));
        }

        // Like the click handlers, a replaced selection is reported through OnSelectionChanged.
        await OnContextMenu.InvokeAsync((e.ClientX, e.ClientY, fileId, folderId));
    }

    private async Task HandleBackgroundContextMenu(MouseEventArgs e)
    {
        // Right-click on background — deselect all, show background context menu
        State.ClearSelection();
        // Both ids are null, which is how the receiver tells this menu apart from an item menu.
        await OnContextMenu.InvokeAsync((e.ClientX, e.ClientY, null, null));
    }

    /// <summary>
    /// Adds the item without clearing, so dragging an unselected item carries the existing
    /// selection along: with {A} selected, dragging B gives {A, B}.
    /// </summary>
    private void HandleDragStart(DragEventArgs e, Guid? fileId, Guid? folderId)
    {
        // If item not in selection, select it
        if (fileId.HasValue && !State.SelectedFiles.Contains(fileId.Value))
        {
            State.SelectedFiles.Add(fileId.Value);
        }
        else if (folderId.HasValue && !State.SelectedFolders.Contains(folderId.Value))
        {
            State.SelectedFolders.Add(folderId.Value);
        }
    }

    /// <summary>
    /// Drops the selected files and folders, the target folder itself left out, onto the folder.
    /// </summary>
    private async Task HandleDrop(FolderTreeNodeDto folder)
    {
        // With folders X and Y selected and dropped onto Y, FolderIds is [X] and TargetFolderId is
        // Y. ToList copies both sets, so later selection changes do not alter the payload.
        await OnDrop.InvokeAsync(new DragDropEventArgs
        {
            FileIds = State.SelectedFiles.ToList(),
            FolderIds = State.SelectedFolders.Where(id => id != folder.Id).ToList(),
            TargetFolderId = folder.Id,
            TargetPath = folder.Path
        });
    }

    private async Task HandleRenameKeyUp(KeyboardEventArgs e, Guid id, bool isFolder)
    {
        // Other keys do nothing here. The typed text reaches _renameText only through the input's
        // onchange binder.
        if (e.Key == "Enter")
        {
            await FinishRename(id, isFolder);
        }
        else if (e.Key == "Escape")
        {
            // Escape clears the state without calling OnRename, and the next rename of any item
            // reseeds _renameText.
            State.IsRenaming = false;
            State.RenamingItemId = null;
            _lastRenamingItemId = null;
        }
    }

    /// <summary>
    /// Blank or whitespace-only text ends the rename without raising OnRename. Otherwise the text
    /// is sent as typed, without trimming.
    /// </summary>
    private async Task FinishRename(Guid id, bool isFolder)
    {
        // Rename mode ends before OnRename is raised, so a second call (the blur after Enter)
        // finds it ended and does nothing.
        if (!State.IsRenaming) return;
        // Clearing _lastRenamingItemId here means a later rename of the same item seeds its text
        // again.
        State.IsRenaming = false;
        State.RenamingItemId = null;
        _lastRenamingItemId = null;

        if (!string.IsNullOrWhiteSpace(_renameText))
        {
            await OnRename.InvokeAsync((id, _renameText, isFolder));
        }
    }

    private async Task SortBy(string field)
    {
        // Clicking the active column flips the direction. Clicking a new column sorts it
        // ascending. State changes here; OnSortChanged then reloads the contents in that order.
        if (State.SortField == field)
        {
            // With SortField "Name" ascending, clicking Name gives Name descending. Clicking Size
            // next gives Size ascending.
            State.SortDescending = !State.SortDescending;
        }
        else
        {
            State.SortField = field;
            State.SortDescending = false;
        }

        await OnSortChanged.InvokeAsync();
    }

    /// <summary>
    /// Only the active column gets an arrow: down for descending, up for ascending, each with a
    /// leading space.
    /// </summary>
    private string GetSortIndicator(string field)
    {
        if (State.SortField != field)
            return "";
        return State.SortDescending ? " ↓" : " ↑";
    }

    // Helpers for template

    [Inject]
    protected IFileItemUrlProvider FileItemUrlProvider { get; set; } = default!;

    private string GetThumbnailUrl(FileItemDto file)
    {
        // The second argument is the ticks of LastModificationTime, or of CreationTime when that
        // is null, so its value changes once the file is modified. The other arguments come
        // straight from the file.
        return FileItemUrlProvider.GetThumbnailUrl(
            file.Id,
            (file.LastModificationTime ?? file.CreationTime).Ticks,
            file.StructureBaseUrl,
            file.StructureIsPublicAccess,
            file.ThumbnailBlobName,
            file.TenantId,
            file.StructureStorageProvider);
    }

    /// <summary>
    /// Returns the VelneNix icon name for a folder, normalising legacy DevExpress-style names.
    /// DB stores names like "fa-layer-group" which need to become "layers".
    /// </summary>
    private static string GetFolderIconName(FolderTreeNodeDto folder)
        => NormalizeIconName(folder.Icon ?? "folder");

    /// <summary>
    /// Returns the VelneNix icon name for a file based on its MIME type.
    /// </summary>
    private static string GetFileIconName(FileItemDto file)
    {
        // Arms are tried in order. Image, Video and Audio map by FileType alone. Document then
        // tests MimeType substrings case-sensitively, and the first match wins: "application/pdf"
        // gives file-pdf, and a .docx type contains "wordprocessingml", which matches "word" and
        // gives file-doc. Only non-document types reach the archive test, so a Document whose
        // MimeType contains "zip" still ends as file-text.
        return file.FileType switch
        {
            FileType.Image => "file-image",
            FileType.Video => "file-video",
            FileType.Audio => "file-audio",
            FileType.Document =>
                file.MimeType.Contains("pdf") ? "file-pdf" :
                file.MimeType.Contains("word") || file.MimeType.Contains("msword") || file.MimeType.Contains("opendocument.text") ? "file-doc" :
                file.MimeType.Contains("excel") || file.MimeType.Contains("spreadsheet") || file.MimeType.Contains("opendocument.spreadsheet") ? "file-excel" :
                file.MimeType.Contains("powerpoint") || file.MimeType.Contains("presentation") || file.MimeType.Contains("opendocument.presentation") ? "file-ppt" :
                file.MimeType.Contains("csv") ? "file-csv" :
                file.MimeType.Contains("json") ? "file-json" :
                file.MimeType.Contains("xml") ? "file-xml" : "file-text",
            _ when file.MimeType.Contains("zip") || file.MimeType.Contains("archive") || file.MimeType.Contains("x-rar") || file.MimeType.Contains("x-7z") => "file-archive",
            _ => "file"
        };
    }

    /// <summary>
    /// Strips DevExpress "fa-" prefix and maps old Snowflake-era names that
    /// no longer exist in BrabeVel to the equivalent BrabeVel alias.
    /// </summary>
    private static string NormalizeIconName(string icon)
    {
        // Null or empty falls back to "folder". GetFolderIconName already replaces null with
        // "folder" before calling this.
        if (string.IsNullOrEmpty(icon)) return "folder";

        // Strip "fa-" prefix if present  (e.g. "fa-layer-group" → "layer-group")
        var name = icon.StartsWith("fa-", StringComparison.OrdinalIgnoreCase)
            ? icon[3..]
            : icon;

        // Map old alias → BrabeVel alias for names that existed in SelviRia only
        name = name switch
        {
            "folder-open"  => "folder-open",
            "folder"       => "folder",
            "building"     => "building",
            // renamed aliases
            "layer-group"  => "layers",
            "calendar"     => "calendar",
            "home"         => "home",
            // fallback to folder for anything unknown
            _ => ValdeRa.VelneNix.Icons.BrabeVel.Exists(name) ? name : "folder"
        };

        return name;
    }

    private string GetFolderIconStyle(FolderTreeNodeDto folder)
    {
        // An explicit Color wins. The type switch is the right operand of ??, so it supplies a
        // default only when Color is null: a Structure folder with no colour gives "color:
        // #8b5cf6;". Color is written into the style exactly as stored.
        var color = folder.Color ?? folder.Type switch
        {
            FolderTypeDto.System => "#6366f1",      // Indigo
            FolderTypeDto.Structure => "#8b5cf6",   // Violet
            FolderTypeDto.TemporaryFiles => "#06b6d4", // Cyan
            _ => "#f59e0b"                          // Amber
        };
        return $"color: {color};";
    }

    private string GetFileType(FileItemDto file)
    {
        // Fixed English labels for the details Type column; any FileType other than the four
        // listed shows "File".
        return file.FileType switch
        {
            FileType.Image => "Image",
            FileType.Video => "Video",
            FileType.Audio => "Audio",
            FileType.Document => "Document",
            _ => "File"
        };
    }

    private string FormatFileSize(long bytes)
    {
        // Divides by 1024 while the value is at least 1024, stopping at GB. 1023 gives "1023 B",
        // 1536 gives "1.5 KB" and 1048576 gives "1 MB". Anything past 1024 GB stays in GB, so 2 TB
        // gives "2048 GB". At most two decimals are kept, trailing zeros are dropped, and the
        // decimal separator follows the current culture.
        string[] sizes = { "B", "KB", "MB", "GB" };
        double len = bytes;
        int order = 0;
        while (len >= 1024 && order < sizes.Length - 1)
        {
            order++;
            len = len / 1024;
        }
        return $"{len:0.##} {sizes[order]}";
    }
}
