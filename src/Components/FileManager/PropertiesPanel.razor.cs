/*
 * Renders a read-only properties view for whatever the parent has selected, choosing one of four
 * layouts from how many files and folders are selected. The render tree is built by hand, and each
 * layout method draws its sequence numbers from its own range: 10 and up for a single file, 200
 * and up for a single folder, 300 and up for the summary. The single-file view is the only one
 * that calls the injected URL provider, for a thumbnail and, on AI structures, an audio stream.
 * Small static or pure helpers map types to icon names and labels and format byte counts. No state
 * is kept between renders besides the two parameters and the injected services.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;
using ValdeRa.ZalnoLor.FileManager.Localization;
using ValdeRa.VelneNix.Components;
using ValdeRa.VelneNix.Components.Actions;
using ValdeRa.VelneNix.Components.Common;
using ValdeRa.VelneNix.Components.Feedback;
using ValdeRa.ZalnoLor.FileManager.Blazor.Public.Services;
using ValdeRa.ZalnoLor.FileManager.FileItems;
using ValdeRa.ZalnoLor.FileManager.FileFolders;
using ValdeRa.ZalnoLor.FileManager.FileTypes;

namespace ValdeRa.ZalnoLor.FileManager.Blazor.Components.FileManager;

public class PropertiesPanel : ComponentBase
{
    [Inject] protected IFileItemUrlProvider FileItemUrlProvider { get; set; }
    
    /// <summary>
    /// Builds the thumbnail address from the file's storage fields. The second argument is the
    /// last-modification ticks, falling back to creation ticks, so its value changes once a
    /// modification time is recorded.
    /// </summary>
    private string GetThumbnailUrl(FileItemDto file)
    {
        return FileItemUrlProvider.GetThumbnailUrl(
            file.Id, 
            (file.LastModificationTime?.Ticks ?? file.CreationTime.Ticks), 
            file.StructureBaseUrl, 
            file.StructureIsPublicAccess, 
            file.ThumbnailBlobName, 
            file.TenantId,
            file.StructureStorageProvider);
    }
    [Inject] private IStringLocalizer<ZalnoLorFileManagerResource> L { get; set; }

    /// <summary>
    /// Starts as an empty list so the count checks in BuildRenderTree work when the parent never
    /// sets it.
    /// </summary>
    [Parameter] public List<FileItemDto> SelectedFiles { get; set; } = new();
    [Parameter] public List<FolderTreeNodeDto> SelectedFolders { get; set; } = new();

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "fm-properties-panel");

        // The branches are tested in order: exactly one file and no folders gives the file view,
        // and exactly one folder and no files gives the folder view. Any other total above one
        // gives the summary, for example one file plus one folder (total 2). Only an empty
        // selection reaches the final prompt.
        if (SelectedFiles.Count == 1 && !SelectedFolders.Any())
        {
            RenderFileProperties(builder, SelectedFiles.First());
        }
        else if (SelectedFolders.Count == 1 && !SelectedFiles.Any())
        {
            RenderFolderProperties(builder, SelectedFolders.First());
        }
        else if (SelectedFiles.Count + SelectedFolders.Count > 1)
        {
            RenderSelectionSummary(builder);
        }
        else
        {
            // Only this branch uses sequence 2, and the layout methods start at 10, so frames from
            // different branches never share a sequence number during diffing.
            builder.AddMarkupContent(2, "<div class=\"fm-properties-empty\"><p class=\"text-muted\">Select an item to view properties</p></div>");
        }

        builder.CloseElement();
    }

    private void RenderFileProperties(RenderTreeBuilder builder, FileItemDto file)
    {
        builder.OpenElement(10, "div");
        builder.AddAttribute(11, "class", "fm-properties-header");

        builder.OpenElement(12, "div");
        builder.AddAttribute(13, "class", "fm-properties-icon");
        // A picture is shown only for images that have a thumbnail blob. Every other file,
        // including an image without a thumbnail, gets a type icon from GetFileIconName.
        if (file.FileType == FileType.Image && !string.IsNullOrEmpty(file.ThumbnailBlobName))
        {
            builder.OpenElement(14, "img");
            builder.AddAttribute(15, "src", GetThumbnailUrl(file));
            builder.AddAttribute(16, "alt", file.Alt);
            builder.CloseElement();
        }
        else
        {
            builder.OpenComponent<SbIcon>(17);
            builder.AddComponentParameter(18, "Name", GetFileIconName(file));
            builder.AddComponentParameter(19, "Size", SbSize.ExtraLarge);
            builder.CloseComponent();
        }
        builder.CloseElement();

        // Whitespace text between the icon and title blocks, kept as its own frame.
        builder.AddMarkupContent(20, "\n            ");
        builder.OpenElement(21, "div");
        builder.AddAttribute(22, "class", "fm-properties-title");
        builder.AddContent(23, file.OriginalName);
        builder.CloseElement();

        builder.CloseElement();

        builder.AddMarkupContent(24, "\n        ");
        builder.OpenElement(25, "div");
        builder.AddAttribute(26, "class", "fm-properties-body");
        builder.OpenElement(27, "dl");

        // The term label and the whitespace after it are emitted as one raw markup frame, and the
        // dd element is built separately. These labels are fixed English text, unlike the
        // structure row, which goes through the localizer.
        builder.AddMarkupContent(28, "<dt>Type</dt>\n                ");
        builder.OpenElement(29, "dd");
        builder.AddContent(30, GetFileTypeName(file));
        builder.CloseElement();

        builder.AddMarkupContent(31, "<dt>Size</dt>\n                ");
        builder.OpenElement(32, "dd");
        builder.AddContent(33, FormatFileSize(file.Size));
        builder.CloseElement();

        // The row appears only when both width and height are present, for example 1920 and 1080
        // giving "1920×1080 px".
        if (file.Width.HasValue && file.Height.HasValue)
        {
            builder.AddMarkupContent(34, "<dt>Dimensions</dt>\n                    ");
            builder.OpenElement(35, "dd");
            builder.AddContent(36, $"{file.Width}×{file.Height} px");
            builder.CloseElement();
        }

        if (file.Duration.HasValue)
        {
            builder.AddMarkupContent(37, "<dt>Duration</dt>\n                    ");
            builder.OpenElement(38, "dd");
            // In a TimeSpan custom format the colons must be escaped. hh is the Hours component
            // (0–23), so the Days part of the value is not printed.
            builder.AddContent(39, file.Duration.Value.ToString("hh\\:mm\\:ss"));
            builder.CloseElement();
        }

        builder.AddMarkupContent(40, "<dt>Created</dt>\n                ");
        builder.OpenElement(41, "dd");
        // The timestamp is printed as stored, with no time-zone conversion in this method.
        builder.AddContent(42, file.CreationTime.ToString("yyyy-MM-dd HH:mm:ss"));
        builder.CloseElement();

        if (file.LastModificationTime.HasValue)
        {
            builder.AddMarkupContent(43, "<dt>Modified</dt>\n                    ");
            builder.OpenElement(44, "dd");
            builder.AddContent(45, file.LastModificationTime.Value.ToString("yyyy-MM-dd HH:mm:ss"));
            builder.CloseElement();
        }

        builder.AddMarkupContent(46, "<dt>MIME Type</dt>\n                ");
        builder.OpenElement(47, "dd");
        builder.AddContent(48, file.MimeType);
        builder.CloseElement();

        if (!string.IsNullOrEmpty(file.Alt))
        {
            builder.AddMarkupContent(49, "<dt>Alt Text</dt>\n                    ");
            builder.OpenElement(50, "dd");
            builder.AddContent(51, file.Alt);
            builder.CloseElement();
        }

        // Both a null list and an empty list skip the row.
        if (file.Tags != null && file.Tags.Any())
        {
            builder.AddMarkupContent(52, "<dt>Tags</dt>\n                    ");
            builder.OpenElement(53, "dd");
            // Every chip in the loop reuses sequences 54–59 with no key, so chips are matched by
            // position when the tag list changes.
            foreach (var tag in file.Tags)
            {
                builder.OpenComponent<SbChip>(54);
                builder.AddComponentParameter(55, "Color", SbColor.Default);
                builder.AddComponentParameter(56, "Size", SbSize.Small);
                builder.AddComponentParameter(57, "Class", "me-1");
                // The lambda captures the foreach variable, which is fresh on each iteration, so
                // each chip renders its own tag.
                builder.AddAttribute(58, "ChildContent", (RenderFragment)(content => content.AddContent(59, tag)));
                builder.CloseComponent();
            }
            builder.CloseElement();
        }

        // This row exists only for files that belong to a structure. Its label and chip both come
        // from StructureKey.
        if (!string.IsNullOrEmpty(file.StructureKey))
        {
            builder.OpenElement(60, "dt");
            builder.AddContent(61, L["FileStructure"].Value);
            builder.CloseElement();
            builder.AddMarkupContent(62, "\n                    ");
            builder.OpenElement(63, "dd");

            builder.OpenComponent<SbChip>(64);
            builder.AddComponentParameter(65, "Color", SbColor.Primary);
            builder.AddComponentParameter(66, "Size", SbSize.Small);
            builder.AddAttribute(67, "ChildContent", (RenderFragment)(content => content.AddContent(68, file.StructureKey)));
            builder.CloseComponent();

            // The source link is added only when there is an entity id. GetSourceEntityUrl still
            // yields "#" unless the structure is an AI one.
            if (file.SourceEntityId.HasValue)
            {
                builder.OpenComponent<SbButton>(69);
                builder.AddComponentParameter(70, "Size", SbSize.Small);
                builder.AddComponentParameter(71, "Variant", SbButtonVariant.Text);
                builder.AddComponentParameter(72, "Href", GetSourceEntityUrl(file));
                // Title receives the LocalizedString object itself, while the button text below
                // uses its Value string.
                builder.AddComponentParameter(73, "Title", L["ViewSource"]);
                builder.AddAttribute(74, "StartIcon", (RenderFragment)(icon =>
                {
                    icon.OpenComponent<SbIcon>(75);
                    icon.AddComponentParameter(76, "Name", "external-link");
                    icon.CloseComponent();
                }));
                builder.AddAttribute(77, "ChildContent", (RenderFragment)(content => content.AddContent(78, L["ViewSource"].Value)));
                builder.CloseComponent();
            }

            builder.CloseElement();
        }

        // The archive date is shown only when ArchivedAt is set, and only as year-month-day.
        if (file.IsArchived)
        {
            builder.AddMarkupContent(79, "<dt>Status</dt>\n                    ");
            builder.OpenElement(80, "dd");

            builder.OpenComponent<SbChip>(81);
            builder.AddComponentParameter(82, "Color", SbColor.Warning);
            builder.AddComponentParameter(83, "Size", SbSize.Small);
            builder.AddAttribute(84, "ChildContent", (RenderFragment)(content => content.AddContent(85, "Archived")));
            builder.CloseComponent();

            if (file.ArchivedAt.HasValue)
            {
                builder.OpenElement(86, "span");
                builder.AddAttribute(87, "class", "text-muted ms-2");
                builder.AddContent(88, file.ArchivedAt.Value.ToString("yyyy-MM-dd"));
                builder.CloseElement();
            }

            builder.CloseElement();
        }

        // The row heading is written for every AI-structure file, but only audio and image types
        // get body content. Other types leave an empty dd.
        if (IsAIStructure(file))
        {
            builder.AddMarkupContent(89, "<dt>AI Processing</dt>\n                    ");
            builder.OpenElement(90, "dd");

            if (file.FileType == FileType.Audio)
            {
                builder.OpenElement(91, "div");
                builder.AddAttribute(92, "class", "mt-2");

                builder.OpenElement(93, "small");
                builder.AddAttribute(94, "class", "text-muted");
                builder.AddContent(95, L["AIProcessedAudio"].Value);
                builder.CloseElement();

                // The player is added only when a main blob name exists, since GetStreamUrl passes
                // BlobName to the provider.
                if (!string.IsNullOrEmpty(file.BlobName))
                {
                    builder.OpenElement(96, "audio");
                    // Adding an attribute with no value renders it as the boolean attribute
                    // "controls".
                    builder.AddAttribute(97, "controls");
                    builder.AddAttribute(98, "src", GetStreamUrl(file));
                    builder.AddAttribute(99, "style", "width: 100%; max-width: 400px;");
                    builder.AddAttribute(100, "class", "mt-2");
                    builder.CloseElement();
                }

                builder.CloseElement();
            }
            else if (file.FileType == FileType.Image)
            {
                builder.OpenElement(101, "small");
                builder.AddAttribute(102, "class", "text-muted");
                builder.AddContent(103, L["AIProcessedImage"].Value);
                builder.CloseElement();
            }

            builder.CloseElement();
        }

        // Closes the dl element and then the body div opened at sequences 27 and 25.
        builder.CloseElement();
        builder.CloseElement();
    }

    private void RenderFolderProperties(RenderTreeBuilder builder, FolderTreeNodeDto folder)
    {
        builder.OpenElement(200, "div");
        builder.AddAttribute(201, "class", "fm-properties-header");

        builder.OpenElement(202, "div");
        builder.AddAttribute(203, "class", "fm-properties-icon");
        // A folder with no color gets a fixed amber hex value. Any color that is set is
        // concatenated into the style string unchanged.
        builder.AddAttribute(204, "style", "color: " + (folder.Color ?? "#f59e0b"));
        builder.OpenComponent<SbIcon>(205);
        builder.AddComponentParameter(206, "Name", GetFolderIconName(folder));
        builder.AddComponentParameter(207, "Size", SbSize.ExtraLarge);
        builder.CloseComponent();
        builder.CloseElement();

        builder.AddMarkupContent(208, "\n            ");
        builder.OpenElement(209, "div");
        builder.AddAttribute(210, "class", "fm-properties-title");
        builder.AddContent(211, folder.Name);
        builder.CloseElement();

        builder.CloseElement();

        builder.AddMarkupContent(212, "\n        ");
        builder.OpenElement(213, "div");
        builder.AddAttribute(214, "class", "fm-properties-body");
        builder.OpenElement(215, "dl");

        builder.AddMarkupContent(216, "<dt>Type</dt>\n                ");
        builder.OpenElement(217, "dd");
        builder.AddContent(218, GetFolderTypeName(folder));
        builder.CloseElement();

        builder.AddMarkupContent(219, "<dt>Path</dt>\n                ");
        builder.OpenElement(220, "dd");
        // Path and file count come straight from the node, with no formatting.
        builder.AddContent(221, folder.Path);
        builder.CloseElement();

        builder.AddMarkupContent(222, "<dt>Files</dt>\n                ");
        builder.OpenElement(223, "dd");
        builder.AddContent(224, folder.FileCount);
        builder.CloseElement();

        // The Shared row is written only for shared folders. Non-shared folders show no row at all
        // rather than "No".
        if (folder.IsShared)
        {
            builder.AddMarkupContent(225, "<dt>Shared</dt>\n                    ");
            builder.AddMarkupContent(226, "<dd>Yes</dd>");
        }

        builder.CloseElement();
        builder.CloseElement();
    }

    private void RenderSelectionSummary(RenderTreeBuilder builder)
    {
        // Used only for the title text. The Files and Folders rows below show the two counts
        // separately.
        var totalCount = SelectedFiles.Count + SelectedFolders.Count;

        builder.OpenElement(300, "div");
        builder.AddAttribute(301, "class", "fm-properties-header");

        builder.OpenElement(302, "div");
        builder.AddAttribute(303, "class", "fm-properties-icon");
        builder.OpenComponent<SbIcon>(304);
        builder.AddComponentParameter(305, "Name", "file");
        builder.AddComponentParameter(306, "Size", SbSize.ExtraLarge);
        builder.CloseComponent();
        builder.CloseElement();

        builder.AddMarkupContent(307, "\n            ");
        builder.OpenElement(308, "div");
        builder.AddAttribute(309, "class", "fm-properties-title");
        builder.AddContent(310, $"{totalCount} items selected");
        builder.CloseElement();

        builder.CloseElement();

        builder.AddMarkupContent(311, "\n        ");
        builder.OpenElement(312, "div");
        builder.AddAttribute(313, "class", "fm-properties-body");
        builder.OpenElement(314, "dl");

        builder.AddMarkupContent(315, "<dt>Files</dt>\n                ");
        builder.OpenElement(316, "dd");
        builder.AddContent(317, SelectedFiles.Count);
        builder.CloseElement();

        builder.AddMarkupContent(318, "<dt>Folders</dt>\n                ");
        builder.OpenElement(319, "dd");
        builder.AddContent(320, SelectedFolders.Count);
        builder.CloseElement();

        builder.AddMarkupContent(321, "<dt>Total Size</dt>\n                ");
        builder.OpenElement(322, "dd");
        // Only file sizes are added up, because folders contribute nothing to the total. For
        // example, two files of 1024 and 512 bytes give "1.5 KB".
        builder.AddContent(323, FormatFileSize(SelectedFiles.Sum(f => f.Size)));
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();
    }

    private static string GetFolderIconName(FolderTreeNodeDto folder)
    {
        // A null icon becomes "folder". A leading "fa-" in any letter case is removed, so
        // "fa-star" becomes "star" and "FA-Star" becomes "Star". Other names pass through as they
        // are.
        var icon = folder.Icon ?? "folder";
        return icon.StartsWith("fa-", StringComparison.OrdinalIgnoreCase) ? icon[3..] : icon;
    }

    private static string GetFileIconName(FileItemDto file)
    {
        // Document icons are chosen by case-sensitive substring tests on MimeType, and the first
        // match wins. For example, the Office spreadsheet type fails the pdf, word and
        // opendocument.text tests and matches "spreadsheet", giving file-excel. The
        // word-processing type matches "word" first. Types outside the listed four only check for
        // archive formats before falling back to "file".
        return file.FileType switch
        {
            FileType.Image => "file-image",
            FileType.Video => "file-video",
            FileType.Audio => "file-audio",
            FileType.Document => file.MimeType.Contains("pdf") ? "file-pdf" :
                                                      file.MimeType.Contains("word") || file.MimeType.Contains("msword") || file.MimeType.Contains("opendocument.text") ? "file-doc" :
                                                      file.MimeType.Contains("excel") || file.MimeType.Contains("spreadsheet") || file.MimeType.Contains("opendocument.spreadsheet") ? "file-excel" :
                                                      file.MimeType.Contains("powerpoint") || file.MimeType.Contains("presentation") || file.MimeType.Contains("opendocument.presentation") ? "file-ppt" :
                                                      file.MimeType.Contains("csv") ? "file-csv" :
                                                      file.MimeType.Contains("json") ? "file-json" :
                                                      file.MimeType.Contains("xml") ? "file-xml" :
                                                      "file-text",
            _ => file.MimeType.Contains("zip") || file.MimeType.Contains("archive") || file.MimeType.Contains("x-rar") || file.MimeType.Contains("x-7z") ? "file-archive" :
                 "file"
        };
    }

    /// <summary>
    /// Returns a fixed English label for each file type, with "File" for anything not listed.
    /// </summary>
    private string GetFileTypeName(FileItemDto file)
    {
        return file.FileType switch
        {
            FileType.Image => "Image",
            FileType.Video => "Video",
            FileType.Audio => "Audio",
            FileType.Document => "Document",
            _ => "File"
        };
    }

    /// <summary>
    /// Regular folders and any unlisted type both display as "Folder".
    /// </summary>
    private string GetFolderTypeName(FolderTreeNodeDto folder)
    {
        return folder.Type switch
        {
            FolderTypeDto.TenantRoot => "Tenant Root",
            FolderTypeDto.StructureFolder => "Structure Folder",
            FolderTypeDto.DateFolder => "Date Folder",
            FolderTypeDto.Regular => "Folder",
            _ => "Folder"
        };
    }

    /// <summary>
    /// Divides by 1024 while the value is at least 1024, stopping at GB. For example, 1536 becomes
    /// 1.5 KB and 0 stays "0 B". Two tebibytes are shown as 2048 GB, since there is no larger unit.
    /// </summary>
    private string FormatFileSize(long bytes)
    {
        var sizes = new[] { "B", "KB", "MB", "GB" };
        double len = bytes;
        int order = 0;
        while (len >= 1024 && order < sizes.Length - 1)
        {
            order++;
            len /= 1024;
        }
        // "0.##" keeps at most two decimals and drops trailing zeros, using the current culture's
        // decimal separator.
        return $"{len:0.##} {sizes[order]}";
    }

    private string GetSourceEntityUrl(FileItemDto file)
    {
        // The button Href falls back to "#" when there is no id or key, and again below for any
        // non-AI structure.
        if (!file.SourceEntityId.HasValue || string.IsNullOrEmpty(file.StructureKey))
            return "#";

        // AI structure - go to AI usage logs
        if (IsAIStructure(file))
        {
            // The nullable id interpolates as its underlying value here, because the guard above
            // has already ruled out the null case.
            return $"/admin/ai/usage-logs?id={file.SourceEntityId}";
        }

        return "#";
    }
    
    private static bool IsAIStructure(FileItemDto file)
    {
        // True for any key whose first two letters are "AI" in any case, such as "ai-images". A
        // null key makes the comparison false rather than throwing.
        return file.StructureKey?.StartsWith("AI", StringComparison.OrdinalIgnoreCase) == true;
    }
    
    /// <summary>
    /// Uses the same version argument as GetThumbnailUrl (modification ticks, else creation ticks)
    /// but passes the main BlobName instead of the thumbnail blob.
    /// </summary>
    private string GetStreamUrl(FileItemDto file)
    {
        return FileItemUrlProvider.GetStreamUrl(
            file.Id, 
            (file.LastModificationTime?.Ticks ?? file.CreationTime.Ticks), 
            file.StructureBaseUrl, 
            file.StructureIsPublicAccess, 
            file.BlobName, 
            file.TenantId,
            file.StructureStorageProvider);
    }
}
