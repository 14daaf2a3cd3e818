/*
 * Renders one node of the folder tree: it works out whether the node is selected and which icon
 * name, colour style and label to show, and it forwards clicks to the parent through callbacks. A
 * single click raises OnSelect, while a double click and the toggle control both raise OnToggle
 * with the same node.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using ValdeRa.ZalnoLor.FileManager.FileFolders;
using System;
using System.Threading.Tasks;


namespace ValdeRa.ZalnoLor.FileManager.Blazor.Components.FileManager;

public partial class FolderTreeNode
{
    [Parameter]
    public FolderTreeNodeDto Node { get; set; } = default!;

    [Parameter]
    public Guid? SelectedFolderId { get; set; }

    [Parameter]
    public EventCallback<FolderTreeNodeDto> OnSelect { get; set; }

    [Parameter]
    public EventCallback<FolderTreeNodeDto> OnToggle { get; set; }

    [Parameter]
    public EventCallback<FolderTreeNodeDto> OnLoadChildren { get; set; }

    /// <summary>
    /// A node matches by Id; a node with no Id counts as selected only when no folder is selected
    /// and its Path is "/", so the root stands for the null selection.
    /// </summary>
    private bool IsSelected => (Node.Id != null && Node.Id == SelectedFolderId) || (Node.Id == null && SelectedFolderId == null && Node.Path == "/");

    private async Task HandleClick()
    {
        await OnSelect.InvokeAsync(Node);
    }

    private async Task HandleDoubleClick()
    {
        await OnToggle.InvokeAsync(Node);
    }

    private async Task HandleToggle()
    {
        await OnToggle.InvokeAsync(Node);
    }

    private string GetFolderIconName()
    {
        if (!string.IsNullOrEmpty(Node.Icon))
        {
            var icon = Node.Icon;
            // The prefix is stripped case-insensitively, e.g. "fa-star" or "FA-star" becomes
            // "star"; other icon values are returned unchanged.
            if (icon.StartsWith("fa-", StringComparison.OrdinalIgnoreCase))
            {
                return icon.Substring(3);
            }
            return icon;
        }
        
        return Node.Type switch
        {
            FolderTypeDto.Tenant => "building",       // Tenant root
            FolderTypeDto.Structure => "layers",     // Structure folder
            FolderTypeDto.Aggregate => "calendar",    // Aggregate folder
            FolderTypeDto.Regular => Node.IsExpanded ? "folder-open" : "folder",
            _ => "folder"
        };
    }

    private string GetNodeDisplayName()
    {
        if (Node.Type == FolderTypeDto.Structure && !string.IsNullOrWhiteSpace(Node.StructureKey))
        {
            // For a StructureKey of "Sales" the key is "Structure:Sales:DisplayName"; if the
            // lookup gives blank text or the key itself, Node.Name is shown instead.
            var resourceKey = "Structure:" + Node.StructureKey + ":DisplayName";
            var localized = L[resourceKey].Value;
            if (!string.IsNullOrWhiteSpace(localized) && localized != resourceKey)
            {
                return localized;
            }
        }

        return Node.Name;
    }

    private string GetIconStyle()
    {
        if (!string.IsNullOrEmpty(Node.Color))
        {
            // Node.Color is inserted into the style as given, so it must already be a valid CSS
            // colour value.
            return $"color: {Node.Color};";
        }
        
        return Node.Type switch
        {
            FolderTypeDto.Tenant => "color: #6366f1;",       // Indigo for tenant
            FolderTypeDto.Structure => "color: #8b5cf6;",    // Purple for structure
            FolderTypeDto.Aggregate => "color: #06b6d4;",     // Cyan for aggregate
            FolderTypeDto.Regular => "color: #f59e0b;",       // Amber for regular
            _ => "color: #f59e0b;"
        };
    }
}
