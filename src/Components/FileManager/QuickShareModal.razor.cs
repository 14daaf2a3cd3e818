/*
 * Renders a dialog in which the user picks how long a link should last for one file, asks the file
 * item service for a temporary access URL, shows that URL read-only and copies it to the
 * clipboard. BuildRenderTree builds the dialog shell, and BuildBody, BuildDurationButtons,
 * BuildCopyButton and BuildFooter supply its nested render fragments. All of them read the same
 * private fields for duration, custom mode, the generated link and loading state. OnParametersSet
 * resets those fields when the dialog is opened. CreateLink turns them into a service request, and
 * Close clears the link and reports the close to the parent through OpenChanged.
 */
using System;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using ValdeRa.ZalnoLor.FileManager.Blazor.Services;
using ValdeRa.ZalnoLor.FileManager.FileItems;
using ValdeRa.ZalnoLor.UI.Notifications;
using ValdeRa.VelneNix.Components;
using ValdeRa.VelneNix.Components.Actions;
using ValdeRa.VelneNix.Components.Common;
using ValdeRa.VelneNix.Components.Forms;
using ValdeRa.VelneNix.Components.Layout;
using ValdeRa.VelneNix.Components.Overlays;

namespace ValdeRa.ZalnoLor.FileManager.Blazor.Components.FileManager;

public class QuickShareModal : FileManagerComponentBase
{
    [Inject] private FileManagerJsInterop JsInterop { get; set; } = default!;
    [Inject] private IFileItemAppService FileItemAppService { get; set; } = default!;

    [Parameter] public bool Open { get; set; }
    [Parameter] public EventCallback<bool> OpenChanged { get; set; }
    [Parameter] public Guid? FileId { get; set; }

    /// <summary>
    /// The minutes of the last preset chosen, starting at the one-day preset. It keeps its value
    /// while custom mode is on, so the custom value overrides it without losing it.
    /// </summary>
    private int _durationMinutes = 1440;
    /// <summary>
    /// An empty string means no link yet. BuildBody hides the link section and CopyToClipboard
    /// returns early while it is empty.
    /// </summary>
    private string _generatedUrl = "";

    /// <summary>
    /// Preset lifetimes in minutes, paired with localisation keys for their labels. The largest,
    /// 10080 (seven days), matches the upper clamp in CreateLink and the custom field's
    /// placeholder.
    /// </summary>
    private static readonly (int Minutes, string LabelKey)[] _presets =
    {
        (60, "Expiration1Hour"),
        (360, "Expiration6Hours"),
        (1440, "Expiration1Day"),
        (4320, "Expiration3Days"),
        (10080, "Expiration7Days")
    };

    private bool _loading;
    private bool _useCustom;
    /// <summary>
    /// The file the open dialog was last set up for, or null while closed. OnParametersSet compares
    /// against it to decide when to reset.
    /// </summary>
    private Guid? _shownFileId;
    /// <summary>
    /// Bound directly to the number field with no check on input. Its range is enforced only by the
    /// clamp in CreateLink.
    /// </summary>
    private int _customMinutes = 1440;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Each fragment method continues one fixed literal numbering (body 7–72, footer slot 73,
        // footer 74–90). This keeps sequence numbers stable for render diffing.
        builder.OpenComponent<SbDialog>(0);
        builder.AddComponentParameter(1, "Open", Open);
        // Close handles both the dialog's close button and the footer Cancel button, so both also
        // clear the generated link.
        builder.AddComponentParameter(2, "OnCloseButtonClick", EventCallback.Factory.Create(this, Close));
        // Closes started by the dialog itself go through OnOpenChanged. That path only forwards
        // the flag and leaves the link in place until the next opening resets it.
        builder.AddComponentParameter(3, "OpenChanged", EventCallback.Factory.Create<bool>(this, OnOpenChanged));
        builder.AddComponentParameter(4, "Title", (string)L["QuickShare"]);
        builder.AddComponentParameter(5, "Size", SbDialogSize.Medium);
        builder.AddComponentParameter(6, "ChildContent", (RenderFragment)BuildBody);
        builder.AddComponentParameter(73, "Footer", (RenderFragment)BuildFooter);
        builder.CloseComponent();
    }

    private void BuildBody(RenderTreeBuilder builder)
    {
        builder.OpenElement(7, "p");
        builder.AddAttribute(8, "class", "text-muted mb-3");
        builder.AddContent(10, (string)L["QuickShareDescription"]);
        builder.CloseElement();

        builder.OpenComponent<SbFormField>(12);
        builder.AddComponentParameter(13, "Label", (string)L["ExpirationTime"]);
        builder.AddComponentParameter(14, "ChildContent", (RenderFragment)(field =>
        {
            field.OpenComponent<SbStack>(15);
            field.AddComponentParameter(16, "Direction", SbStackDirection.Row);
            field.AddComponentParameter(17, "Gap", 2);
            field.AddComponentParameter(18, "Wrap", true);
            field.AddComponentParameter(19, "ChildContent", (RenderFragment)BuildDurationButtons);
            field.CloseComponent();
        }));
        builder.CloseComponent();

        // The custom minutes field appears only after the Custom button has set _useCustom.
        // Choosing a preset hides it again.
        if (_useCustom)
        {
            builder.OpenComponent<SbFormField>(32);
            builder.AddComponentParameter(33, "Label", (string)L["ExpirationCustom"]);
            builder.AddComponentParameter(34, "ChildContent", (RenderFragment)(field =>
            {
                field.OpenComponent<SbTextField<int>>(35);
                field.AddComponentParameter(36, "Type", "number");
                field.AddComponentParameter(37, "Placeholder", "1-10080");
                field.AddComponentParameter(38, "Value", _customMinutes);
                // ValueChanged writes straight into _customMinutes, and ValueExpression gives the
                // field that same member as its binding target.
                field.AddComponentParameter(39, "ValueChanged", EventCallback.Factory.Create<int>(this, value => _customMinutes = value));
                field.AddComponentParameter(40, "ValueExpression", (Expression<Func<int>>)(() => _customMinutes));
                field.CloseComponent();
            }));
            builder.CloseComponent();
        }

        // The link section renders only once a successful CreateLink has stored a non-empty URL.
        if (!string.IsNullOrEmpty(_generatedUrl))
        {
            builder.OpenElement(41, "div");
            builder.AddAttribute(42, "class", "fm-quick-share-link-section");

            builder.OpenComponent<SbFormField>(44);
            builder.AddComponentParameter(45, "Label", (string)L["Link"]);
            builder.AddComponentParameter(46, "InputId", "quick-share-link");
            builder.AddComponentParameter(47, "ChildContent", (RenderFragment)(field =>
            {
                field.OpenComponent<SbTextField<string>>(48);
                field.AddComponentParameter(49, "Id", "quick-share-link");
                field.AddComponentParameter(50, "ReadOnly", true);
                field.AddComponentParameter(51, "Style", "width: 100%");
                field.AddComponentParameter(52, "Class", "fm-quick-share-link-input");
                field.AddComponentParameter(53, "Value", _generatedUrl);
                // Writes back into _generatedUrl so the binding is two-way even though the field
                // is read-only.
                field.AddComponentParameter(54, "ValueChanged", EventCallback.Factory.Create<string>(this, value => _generatedUrl = value));
                field.AddComponentParameter(55, "ValueExpression", (Expression<Func<string>>)(() => _generatedUrl));
                field.AddComponentParameter(56, "EndAdornment", (RenderFragment)BuildCopyButton);
                field.CloseComponent();
            }));
            builder.CloseComponent();

            builder.OpenElement(69, "p");
            builder.AddAttribute(70, "class", "small text-muted mt-2");
            builder.AddContent(72, (string)L["QuickShareLinkNote"]);
            builder.CloseElement();

            builder.CloseElement();
        }
    }

    private void BuildDurationButtons(RenderTreeBuilder builder)
    {
        foreach (var preset in _presets)
        {
            builder.OpenComponent<SbButton>(20);
            builder.AddComponentParameter(21, "Size", SbSize.Small);
            // A preset is highlighted only when custom mode is off and its minutes equal
            // _durationMinutes. For example, the default 1440 highlights the one-day button on a
            // fresh opening.
            builder.AddComponentParameter(22, "Color", !_useCustom && _durationMinutes == preset.Minutes ? SbColor.Primary : SbColor.Default);
            // Each lambda captures its own preset from the foreach iteration, so every button
            // selects its own minutes.
            builder.AddComponentParameter(23, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SelectDuration(preset.Minutes)));
            builder.AddComponentParameter(24, "ChildContent", (RenderFragment)(content => content.AddContent(25, (string)L[preset.LabelKey])));
            builder.CloseComponent();
        }

        builder.OpenComponent<SbButton>(26);
        builder.AddComponentParameter(27, "Size", SbSize.Small);
        builder.AddComponentParameter(28, "Color", _useCustom ? SbColor.Primary : SbColor.Default);
        // Only switches on custom mode. _customMinutes keeps its previous value (1440 after a
        // reset) until the user edits it.
        builder.AddComponentParameter(29, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { _useCustom = true; }));
        builder.AddComponentParameter(30, "ChildContent", (RenderFragment)(content => content.AddContent(31, (string)L["ExpirationCustom"])));
        builder.CloseComponent();
    }

    private void BuildCopyButton(RenderTreeBuilder builder)
    {
        builder.OpenComponent<SbIconButton>(57);
        builder.AddComponentParameter(58, "AriaLabel", (string)L["CopyToClipboard"]);
        builder.AddComponentParameter(59, "Title", (string)L["CopyToClipboard"]);
        builder.AddComponentParameter(60, "Variant", SbButtonVariant.Text);
        builder.AddComponentParameter(61, "Size", SbSize.Small);
        builder.AddComponentParameter(62, "Color", SbColor.Primary);
        builder.AddComponentParameter(63, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, CopyToClipboard));
        builder.AddComponentParameter(64, "ChildContent", (RenderFragment)(content =>
        {
            content.OpenComponent<SbIcon>(65);
            content.AddComponentParameter(66, "Name", "copy");
            content.AddComponentParameter(67, "Size", SbSize.Small);
            content.CloseComponent();
        }));
        builder.CloseComponent();
    }

    private void BuildFooter(RenderTreeBuilder builder)
    {
        builder.OpenComponent<SbStack>(74);
        builder.AddComponentParameter(75, "Direction", SbStackDirection.Row);
        builder.AddComponentParameter(76, "Gap", 2);
        builder.AddComponentParameter(77, "Justify", SbJustify.End);
        builder.AddComponentParameter(78, "ChildContent", (RenderFragment)(footer =>
        {
            footer.OpenComponent<SbButton>(79);
            footer.AddComponentParameter(80, "Color", SbColor.Default);
            footer.AddComponentParameter(81, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Close));
            footer.AddComponentParameter(82, "ChildContent", (RenderFragment)(content => content.AddContent(83, (string)L["Cancel"])));
            footer.CloseComponent();

            footer.OpenComponent<SbButton>(85);
            footer.AddComponentParameter(86, "Color", SbColor.Primary);
            footer.AddComponentParameter(87, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, CreateLink));
            // Disabled while a request is pending, so the link button cannot be pressed again
            // until CreateLink's finally block clears _loading.
            footer.AddComponentParameter(88, "Disabled", _loading);
            footer.AddComponentParameter(89, "ChildContent", (RenderFragment)(content =>
                content.AddContent(90, _loading ? (string)L["Loading"] + "..." : (string)L["CreateLink"])));
            footer.CloseComponent();
        }));
        builder.CloseComponent();
    }

    protected override void OnParametersSet()
    {
        // The reset runs when the dialog opens or is shown for another file, so a parent
        // re-render with Open still true keeps a generated link and the chosen duration.
        if (Open && FileId.HasValue && FileId != _shownFileId)
        {
            _durationMinutes = 1440;
            _generatedUrl = "";
            _useCustom = false;
            _customMinutes = 1440;
        }
        // Storing null while closed means reopening even the same file counts as a change. For
        // example: open file A resets and stores A; a parent re-render with Open still true skips
        // the reset; closing stores null; opening A again resets.
        _shownFileId = Open ? FileId : null;
    }

    private void SelectDuration(int minutes)
    {
        // Choosing a preset also leaves custom mode, which hides the custom field and moves the
        // highlight back to the presets.
        _durationMinutes = minutes;
        _useCustom = false;
    }

    private async Task CreateLink()
    {
        // Without a file id the click does nothing and shows no notification.
        if (!FileId.HasValue)
            return;

        var minutes = _useCustom ? _customMinutes : _durationMinutes;
        // Keeps the lifetime between one minute and seven days. A custom 0 becomes 1, and 20000
        // becomes 10080.
        minutes = Math.Clamp(minutes, 1, 10080);

        _loading = true;
        // Re-renders before the await so the footer button shows the loading text and is disabled
        // while the service call is pending.
        StateHasChanged();

        try
        {
            // If the call throws, _generatedUrl keeps whatever it held before, and only the
            // exception message is shown.
            _generatedUrl = await FileItemAppService.GetTemporaryAccessUrlAsync(FileId.Value, minutes);
            await Notify.SuccessAsync(L["LinkCreated"]);
        }
        catch (Exception ex)
        {
            await Notify.ErrorAsync(ex.Message);
        }
        finally
        {
            // Runs on success and failure alike, so the link button always becomes usable again.
            _loading = false;
            StateHasChanged();
        }
    }

    private async Task CopyToClipboard()
    {
        if (string.IsNullOrEmpty(_generatedUrl))
            return;

        // The interop call reports success as a bool, and a false result produces a warning rather
        // than an error.
        var success = await JsInterop.CopyToClipboard(_generatedUrl);
        if (success)
            await Notify.SuccessAsync(L["CopyToClipboard"]);
        else
            await Notify.WarnAsync(L["CopyToClipboardFailed"]);
    }

    private async Task Close()
    {
        // Clearing the link before notifying the parent means a later opening starts without the
        // old URL showing.
        _generatedUrl = "";
        await OpenChanged.InvokeAsync(false);
    }

    private async Task OnOpenChanged(bool value)
    {
        // Passes the dialog's value on unchanged and resets nothing. Clearing state on the next
        // opening is left to OnParametersSet.
        await OpenChanged.InvokeAsync(value);
    }
}
