/*
 * Renders a file-manager toolbar by building its render tree by hand, emitting a desktop row and a
 * mobile column on every render. Every button only forwards its click to an EventCallback
 * parameter; the parent does the file work and updates State, which the toolbar reads to disable
 * buttons, highlight the source-mode button and pick the view icon. The toolbar keeps only its own
 * UI state: the search text, two menu-open flags and a debounce token, so typing waits 300 ms
 * before OnSearch fires. View-mode callbacks are built once in OnInitialized and reused by both
 * menus.
 */
using System;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using ValdeRa.ZalnoLor.FileManager.FileFolders;
using ValdeRa.VelneNix.Components;
using ValdeRa.VelneNix.Components.Actions;
using ValdeRa.VelneNix.Components.Common;
using ValdeRa.VelneNix.Components.Layout;
using ValdeRa.VelneNix.Components.Overlays;

namespace ValdeRa.ZalnoLor.FileManager.Blazor.Components.FileManager;

/// <summary>
/// Explorer-style ribbon toolbar with back/forward/up navigation,
/// refresh, search, new folder, upload, and action buttons.
/// </summary>
public class FileManagerToolbar : FileManagerComponentBase, IDisposable
{
    /// <summary>
    /// Added as a valueless attribute to each element this class opens itself, the way Blazor CSS
    /// isolation marks elements; child components such as SbStack do not receive it from these
    /// calls.
    /// </summary>
    private const string CssScope = "b-lmp9lfenfb";

    /// <summary>
    /// Both search fields render from this one field, so they always show the same text; it is
    /// seeded from State.SearchFilter only in OnInitialized, so later changes to State do not reach
    /// it.
    /// </summary>
    private string _searchText = "";
    /// <summary>
    /// Kept in step with the menu through its OpenChanged callback, so a close reported by the menu
    /// is not undone by the next render passing Open=true again.
    /// </summary>
    private bool _viewMenuOpen;
    private bool _mobileMenuOpen;
    /// <summary>
    /// Replaced on every keystroke after the previous one is cancelled; null until the first edit.
    /// </summary>
    private CancellationTokenSource? _searchDebounceCts;
    /// <summary>
    /// Built once so each render reuses the same callbacks instead of creating five new closures
    /// for every menu it draws.
    /// </summary>
    private EventCallback _setLargeIconsHandler;
    private EventCallback _setSmallIconsHandler;
    private EventCallback _setListHandler;
    private EventCallback _setDetailsHandler;
    private EventCallback _setTilesHandler;

    /// <summary>
    /// The default keeps every State read non-null when the parent supplies no value.
    /// </summary>
    [Parameter]
    public FileManagerState State { get; set; } = new();

    [Parameter]
    public EventCallback OnNavigateBack { get; set; }

    [Parameter]
    public EventCallback OnNavigateForward { get; set; }

    [Parameter]
    public EventCallback OnNavigateUp { get; set; }

    [Parameter]
    public EventCallback OnRefresh { get; set; }

    [Parameter]
    public EventCallback OnNewFolder { get; set; }

    [Parameter]
    public EventCallback OnUpload { get; set; }

    [Parameter]
    public EventCallback OnDelete { get; set; }

    [Parameter]
    public EventCallback OnCut { get; set; }

    [Parameter]
    public EventCallback OnCopy { get; set; }

    [Parameter]
    public EventCallback OnPaste { get; set; }

    [Parameter]
    public EventCallback<FileViewMode> OnViewModeChanged { get; set; }

    [Parameter]
    public EventCallback<FileExplorerSourceMode> OnSourceModeChanged { get; set; }

    [Parameter]
    public EventCallback<string> OnSearch { get; set; }

    [Parameter]
    public bool ShowPropertiesPanel { get; set; }

    [Parameter]
    public EventCallback OnTogglePropertiesPanel { get; set; }

    /// <summary>
    /// Only affects the mobile layout, where it decides whether the Folders button is rendered.
    /// </summary>
    [Parameter]
    public bool ShowFolderTree { get; set; } = true;

    [Parameter]
    public EventCallback OnOpenFoldersDrawer { get; set; }

    protected override void OnInitialized()
    {
        // The fallback keeps _searchText non-null, which the Value parameter of the text field
        // relies on.
        _searchText = State.SearchFilter ?? "";

        // Each handler passes a fixed FileViewMode to OnViewModeChanged; this component never
        // changes State.ViewMode itself.
        _setLargeIconsHandler = EventCallback.Factory.Create(this, () => OnViewModeChanged.InvokeAsync(FileViewMode.LargeIcons));
        _setSmallIconsHandler = EventCallback.Factory.Create(this, () => OnViewModeChanged.InvokeAsync(FileViewMode.SmallIcons));
        _setListHandler = EventCallback.Factory.Create(this, () => OnViewModeChanged.InvokeAsync(FileViewMode.List));
        _setDetailsHandler = EventCallback.Factory.Create(this, () => OnViewModeChanged.InvokeAsync(FileViewMode.Details));
        _setTilesHandler = EventCallback.Factory.Create(this, () => OnViewModeChanged.InvokeAsync(FileViewMode.Tiles));
    }

    /// <summary>
    /// Sequence numbers are literals so the diff can match frames between renders; desktop frames
    /// stay below 242 and mobile frames start there, and helper calls wrap their own frames in
    /// regions so only the region's number must be unique.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "fm-toolbar");
        builder.AddAttribute(2, CssScope);

        // Desktop layout
        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "fm-toolbar-desktop");
        builder.AddAttribute(5, CssScope);
        // The outer stack spreads its two child groups apart with SpaceBetween: navigation, edit
        // and search on one side, mode, view and create actions on the other.
        builder.OpenComponent<SbStack>(6);
        builder.AddComponentParameter(7, "Direction", SbStackDirection.Row);
        builder.AddComponentParameter(8, "Gap", 2);
        builder.AddComponentParameter(9, "Align", SbAlign.Center);
        builder.AddComponentParameter(10, "Justify", SbJustify.SpaceBetween);
        builder.AddComponentParameter(11, "Class", "w-100");
        builder.AddComponentParameter(12, "role", "toolbar");
        builder.AddComponentParameter(13, "aria-label", L["Actions"]);
        builder.AddAttribute(14, "ChildContent", (RenderFragment)BuildDesktopContent);
        builder.CloseComponent();
        builder.CloseElement();

        // Mobile layout
        builder.OpenElement(242, "div");
        builder.AddAttribute(243, "class", "fm-toolbar-mobile");
        builder.AddAttribute(244, CssScope);
        builder.OpenComponent<SbStack>(245);
        builder.AddComponentParameter(246, "Direction", SbStackDirection.Column);
        builder.AddComponentParameter(247, "Gap", 2);
        builder.AddComponentParameter(248, "Class", "w-100");
        builder.AddComponentParameter(249, "role", "toolbar");
        builder.AddComponentParameter(250, "aria-label", L["Actions"]);
        builder.AddAttribute(251, "ChildContent", (RenderFragment)BuildMobileContent);
        builder.CloseComponent();
        builder.CloseElement();

        builder.CloseElement();
    }

    private void BuildDesktopContent(RenderTreeBuilder builder)
    {
        // Left group: navigation, refresh and properties buttons, a divider, the edit buttons, a
        // spacer, then the search field.
        builder.OpenComponent<SbStack>(15);
        builder.AddComponentParameter(16, "Direction", SbStackDirection.Row);
        builder.AddComponentParameter(17, "Gap", 2);
        builder.AddComponentParameter(18, "Align", SbAlign.Center);
        builder.AddAttribute(19, "ChildContent", (RenderFragment)(content =>
        {
            RenderIconButton(content, 20, "arrow-left", L["Back"], OnNavigateBack, !State.CanGoBack);
            RenderIconButton(content, 31, "arrow-right", L["Forward"], OnNavigateForward, !State.CanGoForward);
            // Up is disabled only when there is no current folder id and the path is exactly "/";
            // for example a null id with path "/docs" leaves it enabled.
            RenderIconButton(content, 42, "arrow-up", L["Up"], OnNavigateUp, !State.CurrentFolderId.HasValue && State.CurrentPath == "/");
            // No disabled value is passed, so the Disabled parameter is omitted and Refresh uses
            // the button's own default.
            RenderIconButton(content, 53, "refresh", L["Refresh"], OnRefresh);
            // The button shows Primary while the properties panel is shown, so it acts as an
            // on/off indicator.
            RenderIconButton(content, 63, "info", L["PropertiesPanel"], OnTogglePropertiesPanel,
                color: ShowPropertiesPanel ? SbColor.Primary : SbColor.Default);

            content.OpenElement(72, "div");
            content.AddAttribute(73, "class", "fm-toolbar-divider");
            content.AddAttribute(74, "role", "separator");
            content.AddAttribute(75, CssScope);
            content.CloseElement();

            RenderIconButton(content, 76, "cut", L["Cut"], OnCut, !State.HasSelection);
            RenderIconButton(content, 84, "copy", L["Copy"], OnCopy, !State.HasSelection);
            RenderIconButton(content, 95, "paste", L["Paste"], OnPaste, !State.CanPaste);
            // Delete is the only edit button coloured Danger; like Cut and Copy it is disabled
            // without a selection.
            RenderIconButton(content, 106, "trash", L["Delete"], OnDelete, !State.HasSelection, SbColor.Danger);

            content.OpenElement(116, "div");
            content.AddAttribute(117, "class", "fm-toolbar-spacer");
            content.AddAttribute(118, CssScope);
            content.CloseElement();

            RenderSearchField(content, 119, "fm-toolbar-search");
        }));
        builder.CloseComponent();

        // Right group: source-mode button with label, view menu, New folder and Upload.
        builder.OpenComponent<SbStack>(133);
        builder.AddComponentParameter(134, "Direction", SbStackDirection.Row);
        builder.AddComponentParameter(135, "Gap", 2);
        builder.AddComponentParameter(136, "Align", SbAlign.Center);
        builder.AddAttribute(137, "ChildContent", (RenderFragment)(content =>
        {
            RenderSourceModeButton(content, 138, showLabel: true);

            content.OpenComponent<SbMenu>(152);
            content.AddComponentParameter(153, "Open", _viewMenuOpen);
            // Writes back whatever open state the menu reports, keeping _viewMenuOpen accurate
            // when the menu closes itself.
            content.AddComponentParameter(154, "OpenChanged", EventCallback.Factory.Create<bool>(this, (bool value) => { _viewMenuOpen = value; }));
            content.AddAttribute(155, "AnchorContent", (RenderFragment)(anchor =>
            {
                anchor.OpenComponent<SbButton>(156);
                anchor.AddComponentParameter(157, "Color", SbColor.Default);
                anchor.AddComponentParameter(158, "Size", SbSize.Small);
                anchor.AddComponentParameter(159, "Title", L["ViewOptions"]);
                anchor.AddComponentParameter(160, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { _viewMenuOpen = !_viewMenuOpen; }));
                // The anchor icon follows State.ViewMode, so it changes only after the parent
                // applies a new mode and re-renders.
                anchor.AddAttribute(161, "StartIcon", Icon(GetViewModeIcon()));
                anchor.CloseComponent();
            }));
            // Desktop items put a space between icon and label; the mobile menu passes false.
            content.AddAttribute(164, "ChildContent", (RenderFragment)(items => RenderViewModeItems(items, 165, spaceBeforeLabel: true)));
            content.CloseComponent();

            content.OpenComponent<SbButton>(211);
            content.AddComponentParameter(212, "Color", SbColor.Default);
            content.AddComponentParameter(213, "Size", SbSize.Small);
            // New folder is disabled while the source mode is BlobStorage; Upload has no such
            // condition.
            content.AddComponentParameter(214, "Disabled", State.SourceMode == FileExplorerSourceMode.BlobStorage);
            content.AddComponentParameter(215, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnNewFolder));
            content.AddComponentParameter(216, "Title", L["NewFolder"]);
            content.AddComponentParameter(217, "Class", "fm-toolbar-btn-newfolder");
            content.AddAttribute(218, "StartIcon", Icon("folder-open"));
            content.AddAttribute(221, "ChildContent", ButtonLabel(L["NewFolder"]));
            content.CloseComponent();

            content.OpenComponent<SbButton>(227);
            content.AddComponentParameter(228, "Color", SbColor.Primary);
            content.AddComponentParameter(229, "Size", SbSize.Small);
            content.AddComponentParameter(230, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnUpload));
            content.AddComponentParameter(231, "Title", L["UploadFiles"]);
            content.AddComponentParameter(232, "Class", "fm-toolbar-btn-upload");
            content.AddAttribute(233, "StartIcon", Icon("upload"));
            content.AddAttribute(236, "ChildContent", ButtonLabel(L["Upload"]));
            content.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// First row: optional Folders button, Upload, an icon-only source-mode button, a spacer and an
    /// overflow menu that holds navigation, edit and view actions; second row: the search field.
    /// </summary>
    private void BuildMobileContent(RenderTreeBuilder builder)
    {
        builder.OpenComponent<SbStack>(252);
        builder.AddComponentParameter(253, "Direction", SbStackDirection.Row);
        builder.AddComponentParameter(254, "Gap", 2);
        builder.AddComponentParameter(255, "Align", SbAlign.Center);
        builder.AddAttribute(256, "ChildContent", (RenderFragment)(content =>
        {
            // When skipped, frames 257–267 are simply absent; the later literal sequence numbers
            // still line up, so the diff stays correct.
            if (ShowFolderTree)
            {
                content.OpenComponent<SbButton>(257);
                content.AddComponentParameter(258, "Color", SbColor.Default);
                content.AddComponentParameter(259, "Size", SbSize.Small);
                content.AddComponentParameter(260, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnOpenFoldersDrawer));
                content.AddComponentParameter(261, "Title", L["Folders"]);
                content.AddComponentParameter(262, "AriaLabel", L["Folders"]);
                content.AddAttribute(263, "StartIcon", Icon("folder"));
                // Plain text content here, not the ButtonLabel span used on desktop.
                content.AddAttribute(266, "ChildContent", (RenderFragment)(label => label.AddContent(267, (string)L["Folders"])));
                content.CloseComponent();
            }

            content.OpenComponent<SbButton>(268);
            content.AddComponentParameter(269, "Color", SbColor.Primary);
            content.AddComponentParameter(270, "Size", SbSize.Small);
            content.AddComponentParameter(271, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnUpload));
            content.AddComponentParameter(272, "Title", L["UploadFiles"]);
            content.AddAttribute(273, "StartIcon", Icon("upload"));
            content.AddAttribute(276, "ChildContent", (RenderFragment)(label => label.AddContent(277, (string)L["Upload"])));
            content.CloseComponent();

            RenderSourceModeButton(content, 279, showLabel: false);

            content.OpenElement(287, "div");
            content.AddAttribute(288, "class", "fm-toolbar-spacer");
            content.AddAttribute(289, CssScope);
            content.CloseElement();

            content.OpenComponent<SbMenu>(290);
            content.AddComponentParameter(291, "Placement", SbPlacement.BottomEnd);
            content.AddComponentParameter(292, "Class", "fm-toolbar-mobile-menu");
            content.AddComponentParameter(293, "Open", _mobileMenuOpen);
            // Same write-back as the desktop view menu, using its own flag so the two menus open
            // independently.
            content.AddComponentParameter(294, "OpenChanged", EventCallback.Factory.Create<bool>(this, (bool value) => { _mobileMenuOpen = value; }));
            content.AddAttribute(295, "AnchorContent", (RenderFragment)(anchor =>
            {
                anchor.OpenComponent<SbButton>(296);
                anchor.AddComponentParameter(297, "Color", SbColor.Default);
                anchor.AddComponentParameter(298, "Size", SbSize.Small);
                anchor.AddComponentParameter(299, "AriaLabel", L["MoreActions"]);
                anchor.AddComponentParameter(300, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { _mobileMenuOpen = !_mobileMenuOpen; }));
                anchor.AddAttribute(301, "StartIcon", Icon("more-horizontal"));
                anchor.CloseComponent();
            }));
            content.AddAttribute(302, "ChildContent", (RenderFragment)(items =>
            {
                // These items pass no disabled value, so unlike the desktop buttons they stay
                // enabled whatever CanGoBack, CanGoForward or the current path say.
                RenderMenuItem(items, 303, "arrow-left", L["Back"], OnNavigateBack);
                RenderMenuItem(items, 311, "arrow-right", L["Forward"], OnNavigateForward);
                RenderMenuItem(items, 319, "arrow-up", L["Up"], OnNavigateUp);
                RenderMenuItem(items, 327, "refresh", L["Refresh"], OnRefresh);
                // No highlight here for ShowPropertiesPanel, unlike the desktop button.
                RenderMenuItem(items, 335, "info", L["PropertiesPanel"], OnTogglePropertiesPanel);

                items.OpenElement(342, "div");
                items.AddAttribute(343, "class", "fm-menu-divider");
                items.AddAttribute(344, CssScope);
                items.CloseElement();

                RenderMenuItem(items, 345, "cut", L["Cut"], OnCut, !State.HasSelection);
                RenderMenuItem(items, 352, "copy", L["Copy"], OnCopy, !State.HasSelection);
                RenderMenuItem(items, 361, "paste", L["Paste"], OnPaste, !State.CanPaste);
                // The danger styling comes from a CSS class, since menu items are given no colour
                // parameter.
                RenderMenuItem(items, 370, "trash", L["Delete"], OnDelete, !State.HasSelection, "fm-menu-item--danger");

                items.OpenElement(379, "div");
                items.AddAttribute(380, "class", "fm-menu-divider");
                items.AddAttribute(381, CssScope);
                items.CloseElement();

                // The five view modes are appended to this menu instead of a separate view menu.
                RenderViewModeItems(items, 382, spaceBeforeLabel: false);
            }));
            content.CloseComponent();
        }));
        builder.CloseComponent();

        builder.OpenComponent<SbStack>(421);
        builder.AddComponentParameter(422, "Direction", SbStackDirection.Row);
        builder.AddComponentParameter(423, "Gap", 2);
        builder.AddComponentParameter(424, "Align", SbAlign.Center);
        builder.AddComponentParameter(425, "Class", "fm-toolbar-mobile-search-row");
        // A second class marks the mobile variant; its text and debounce are shared with the
        // desktop field.
        builder.AddAttribute(426, "ChildContent", (RenderFragment)(content => RenderSearchField(content, 427, "fm-toolbar-search fm-toolbar-search--mobile")));
        builder.CloseComponent();
    }

    /// <summary>
    /// Each call returns a new fragment whose sequence numbers start at 0 inside that fragment, so
    /// it can be reused in any slot.
    /// </summary>
    private static RenderFragment Icon(string name) => builder =>
    {
        builder.OpenComponent<SbIcon>(0);
        builder.AddComponentParameter(1, "Name", name);
        builder.CloseComponent();
    };

    /// <summary>
    /// Wraps text in a span with a class, unlike the plain text labels used in the mobile row.
    /// </summary>
    private static RenderFragment ButtonLabel(string text) => builder =>
    {
        builder.OpenElement(0, "span");
        builder.AddAttribute(1, "class", "fm-toolbar-btn-label");
        builder.AddAttribute(2, CssScope);
        builder.AddContent(3, text);
        builder.CloseElement();
    };

    /// <summary>
    /// The region makes sequences 0–7 local, so callers pass one number each and may call this
    /// several times in a row. When disabled is null the Disabled parameter is omitted and the
    /// button keeps its own default. The title doubles as the aria label. The untyped onClick is
    /// wrapped as EventCallback&lt;MouseEventArgs&gt; and the event args are dropped.
    /// </summary>
    private void RenderIconButton(RenderTreeBuilder builder, int sequence, string icon, string title, EventCallback onClick,
        bool? disabled = null, SbColor color = SbColor.Default)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<SbIconButton>(0);
        builder.AddComponentParameter(1, "Color", color);
        builder.AddComponentParameter(2, "Size", SbSize.Small);
        if (disabled.HasValue)
        {
            builder.AddComponentParameter(3, "Disabled", disabled.Value);
        }
        builder.AddComponentParameter(4, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, onClick));
        builder.AddComponentParameter(5, "Title", title);
        builder.AddComponentParameter(6, "AriaLabel", title);
        builder.AddAttribute(7, "Icon", Icon(icon));
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// Builds one menu item inside its own region: Disabled and Class are set only when given, the
    /// icon gets the me-2 class and an optional size, and spaceBeforeLabel inserts a literal space
    /// text node before the label.
    /// </summary>
    private void RenderMenuItem(RenderTreeBuilder builder, int sequence, string icon, string label, EventCallback onClick,
        bool? disabled = null, string? cssClass = null, SbSize? iconSize = null, bool spaceBeforeLabel = false)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<SbMenuItem>(0);
        // The untyped Create overload is used here, so the item's OnClick receives a plain
        // EventCallback rather than a mouse-args one.
        builder.AddComponentParameter(1, "OnClick", EventCallback.Factory.Create(this, onClick));
        if (disabled.HasValue)
        {
            builder.AddComponentParameter(2, "Disabled", disabled.Value);
        }
        if (cssClass != null)
        {
            builder.AddComponentParameter(3, "Class", cssClass);
        }
        builder.AddAttribute(4, "ChildContent", (RenderFragment)(content =>
        {
            content.OpenComponent<SbIcon>(0);
            content.AddComponentParameter(1, "Name", icon);
            content.AddComponentParameter(2, "Class", "me-2");
            if (iconSize.HasValue)
            {
                content.AddComponentParameter(3, "Size", iconSize.Value);
            }
            content.CloseComponent();
            if (spaceBeforeLabel)
            {
                content.AddContent(4, " ");
            }
            content.AddContent(5, label);
        }));
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// Uses the cached handlers, so choosing an item only invokes OnViewModeChanged; it does not
    /// touch either menu flag here.
    /// </summary>
    private void RenderViewModeItems(RenderTreeBuilder builder, int sequence, bool spaceBeforeLabel)
    {
        builder.OpenRegion(sequence);
        RenderMenuItem(builder, 0, "grid", L["LargeIcons"], _setLargeIconsHandler, spaceBeforeLabel: spaceBeforeLabel);
        // Large and Small icons share the grid icon and differ only by this smaller icon size.
        RenderMenuItem(builder, 1, "grid", L["SmallIcons"], _setSmallIconsHandler, iconSize: SbSize.Small, spaceBeforeLabel: spaceBeforeLabel);
        RenderMenuItem(builder, 2, "list", L["List"], _setListHandler, spaceBeforeLabel: spaceBeforeLabel);
        RenderMenuItem(builder, 3, "align-justify", L["Details"], _setDetailsHandler, spaceBeforeLabel: spaceBeforeLabel);
        RenderMenuItem(builder, 4, "columns", L["Tiles"], _setTilesHandler, spaceBeforeLabel: spaceBeforeLabel);
        builder.CloseRegion();
    }

    /// <summary>
    /// The button is Primary while the mode is BlobStorage, and its title always names the blob
    /// view; the text label, which follows the current mode, is added only when showLabel is true.
    /// </summary>
    private void RenderSourceModeButton(RenderTreeBuilder builder, int sequence, bool showLabel)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<SbButton>(0);
        builder.AddComponentParameter(1, "Color",
            State.SourceMode == FileExplorerSourceMode.BlobStorage ? SbColor.Primary : SbColor.Default);
        builder.AddComponentParameter(2, "Size", SbSize.Small);
        builder.AddComponentParameter(3, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, ToggleSourceMode));
        builder.AddComponentParameter(4, "Title", L["BlobStorageView"]);
        builder.AddAttribute(5, "StartIcon", Icon("database"));
        if (showLabel)
        {
            builder.AddAttribute(6, "ChildContent", ButtonLabel(GetSourceModeLabel()));
        }
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// Value, ValueChanged and ValueExpression together are the manual form of two-way binding; the
    /// expression names _searchText as the bound member.
    /// </summary>
    private void RenderSearchField(RenderTreeBuilder builder, int sequence, string cssClass)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", cssClass);
        builder.AddAttribute(2, CssScope);
        builder.OpenComponent<SbTextField<string>>(3);
        builder.AddComponentParameter(4, "Placeholder", (string)L["SearchPlaceholder"]);
        builder.AddComponentParameter(5, "Value", _searchText);
        // Because the callback targets this component, a re-render follows after the handler task
        // ends, which is after the 300 ms wait or its cancellation.
        builder.AddComponentParameter(6, "ValueChanged", EventCallback.Factory.Create<string>(this, async (string value) =>
        {
            _searchText = value;
            await DebouncedSearchAsync();
        }));
        builder.AddComponentParameter(7, "ValueExpression", (Expression<Func<string>>)(() => _searchText));
        // The search icon is decorative, so it is hidden from assistive technology with
        // aria-hidden.
        builder.AddComponentParameter(8, "StartAdornment", (RenderFragment)(adornment =>
        {
            adornment.OpenElement(0, "span");
            adornment.AddAttribute(1, "class", "search-icon");
            adornment.AddAttribute(2, "aria-hidden", "true");
            adornment.AddAttribute(3, CssScope);
            adornment.OpenComponent<SbIcon>(4);
            adornment.AddComponentParameter(5, "Name", "search");
            adornment.CloseComponent();
            adornment.CloseElement();
        }));
        builder.CloseComponent();
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// Each call cancels the previous wait, so only the last edit in a burst reaches OnSearch. For
    /// example, typing "a" at 0 ms and "ab" at 100 ms cancels the first delay at 100 ms, and "ab"
    /// is sent at 400 ms. The token is not passed on to OnSearch, so once the call starts it is not
    /// cancelled. The catch also covers that call, so an OperationCanceledException thrown by the
    /// parent's handler is swallowed too.
    /// </summary>
    private async Task DebouncedSearchAsync()
    {
        _searchDebounceCts?.Cancel();
        _searchDebounceCts = new CancellationTokenSource();
        var token = _searchDebounceCts.Token;

        try
        {
            await Task.Delay(300, token);
            // Sends the field's current text when the delay ends, with null turned into an empty
            // string.
            await OnSearch.InvokeAsync(_searchText ?? "");
        }
        catch (OperationCanceledException)
        {
            // Debounce cancelled
        }
    }

    /// <summary>
    /// LargeIcons and SmallIcons both map to grid, and any value not listed falls back to grid.
    /// </summary>
    private string GetViewModeIcon()
    {
        return State.ViewMode switch
        {
            FileViewMode.LargeIcons => "grid",
            FileViewMode.SmallIcons => "grid",
            FileViewMode.List => "list",
            FileViewMode.Details => "align-justify",
            FileViewMode.Tiles => "columns",
            _ => "grid"
        };
    }

    /// <summary>
    /// Toggles between DirectoryMap and BlobStorage source modes.
    /// Fires OnSourceModeChanged so the parent component can react and reload.
    /// </summary>
    private async Task ToggleSourceMode()
    {
        // Only DirectoryMap switches to BlobStorage; any other value switches to DirectoryMap.
        FileExplorerSourceMode newMode =
            State.SourceMode == FileExplorerSourceMode.DirectoryMap
                ? FileExplorerSourceMode.BlobStorage
                : FileExplorerSourceMode.DirectoryMap;

        // State.SourceMode is not changed here, so the button colour, its label and the New folder
        // state update only after the parent changes State and re-renders.
        await OnSourceModeChanged.InvokeAsync(newMode);
    }

    /// <summary>
    /// Returns a short label for the current source mode indicator button.
    /// </summary>
    private string GetSourceModeLabel()
    {
        // Value turns the localized entry into a plain string for ButtonLabel.
        return State.SourceMode == FileExplorerSourceMode.BlobStorage
            ? L["BlobStorageView"].Value
            : L["DirectoryMapView"].Value;
    }

    /// <summary>
    /// Cancelling ends any pending 300 ms wait, so OnSearch is not invoked after disposal; the
    /// cancellation is caught inside DebouncedSearchAsync.
    /// </summary>
    public void Dispose()
    {
        _searchDebounceCts?.Cancel();
        _searchDebounceCts?.Dispose();
    }
}
