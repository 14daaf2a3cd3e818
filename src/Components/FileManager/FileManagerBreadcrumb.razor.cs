/*
 * Holds the breadcrumb list and navigation callback given by the parent, and chooses each item's
 * label: a single-segment item may take a value found under a key built from that segment, and all
 * others keep their Name.
 */
using System;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using ValdeRa.ZalnoLor.FileManager.FileFolders;
using ValdeRa.ZalnoLor.FileManager.Localization;
using Microsoft.Extensions.Localization;
using ValdeRa.ZalnoLor.FileManager.Blazor.Components.FileManager;
using ValdeRa.ZalnoLor.FileManager.Blazor.Services;
using ValdeRa.VelneNix.Components.Common;
using ValdeRa.VelneNix.Components.Feedback;
using ValdeRa.VelneNix.Components.Forms;
using ValdeRa.VelneNix.Components.Layout;
using System.Linq;
using System.Text.Json;
using System.Collections.Generic;
namespace ValdeRa.ZalnoLor.FileManager.Blazor.Components.FileManager;

public partial class FileManagerBreadcrumb
{
    [Parameter]
    public List<BreadcrumbItemDto> Breadcrumbs { get; set; } = new();

    [Parameter]
    public EventCallback<BreadcrumbItemDto> OnNavigate { get; set; }

    private string GetBreadcrumbDisplayName(BreadcrumbItemDto item)
    {
        // Example: "/Docs/" splits to ["Docs"], giving root "Docs"; "Docs/Sub" also gives "Docs"
        // but fails the next check.
        var root = item.Path.Split('/', StringSplitOptions.RemoveEmptyEntries).FirstOrDefault();
        // Only single-segment paths pass, because trimming slashes must leave exactly the first
        // segment; empty or slash-only paths give a null root and fall through.
        if (!string.IsNullOrWhiteSpace(root) && item.Path.Trim('/') == root)
        {
            var key = $"Structure:{root}:DisplayName";
            var localized = L[key].Value;
            // A blank value or one equal to the key itself counts as no entry, so the item's own
            // Name is used.
            if (!string.IsNullOrWhiteSpace(localized) && localized != key)
            {
                return localized;
            }
        }

        return item.Name;
    }
}
