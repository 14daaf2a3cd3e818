/*
 * Shows a folder tree fetched from IFolderAppService. It loads the top level on start and whenever
 * the parent changes RefreshTrigger, and fetches a node's children only when that node is first
 * expanded. Selection is passed up through OnFolderSelected. Expand state lives on the node
 * objects, so a reload replaces it with fresh nodes whose roots are expanded again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using ValdeRa.ZalnoLor.FileManager.FileFolders;

namespace ValdeRa.ZalnoLor.FileManager.Blazor.Components.FileManager;

public partial class FolderTree
{
    [Inject]
    private IFolderAppService FolderAppService { get; set; } = default!;

    [Parameter]
    public Guid? SelectedFolderId { get; set; }

    [Parameter]
    public bool ShowTenantRoots { get; set; } = false;

    [Parameter]
    public EventCallback<FolderTreeNodeDto> OnFolderSelected { get; set; }

    [Parameter]
    public int RefreshTrigger { get; set; }

    private List<FolderTreeNodeDto> _rootNodes = new();
    private bool _isLoading = true;
    /// <summary>
    /// Starts at -1 so that a RefreshTrigger of 0 or more counts as a change on the first parameter
    /// pass; a parent changes the value, e.g. from 3 to 4, to force a reload.
    /// </summary>
    private int _lastRefreshTrigger = -1;

    protected override async Task OnInitializedAsync()
    {
        await LoadTreeAsync();
    }

    protected override async Task OnParametersSetAsync()
    {
        // Reload when RefreshTrigger changes
        if (RefreshTrigger != _lastRefreshTrigger)
        {
            _lastRefreshTrigger = RefreshTrigger;
            await LoadTreeAsync();
        }
    }

    private async Task LoadTreeAsync()
    {
        // _isLoading is cleared in finally, so it ends false whether the fetch succeeds or fails.
        _isLoading = true;
        try
        {
            _rootNodes = await FolderAppService.GetTreeAsync();
            // Auto-expand root nodes
            foreach (var node in _rootNodes)
            {
                node.IsExpanded = true;
            }
        }
        catch (Exception ex)
        {
            // The error is shown to the user, and the tree stays empty
            await HandleErrorAsync(ex);
            _rootNodes = new List<FolderTreeNodeDto>();
        }
        finally
        {
            _isLoading = false;
        }
    }

    /// <summary>
    /// Load children for a specific node (lazy loading)
    /// </summary>
    private async Task LoadChildrenAsync(FolderTreeNodeDto node)
    {
        // An empty list counts as not loaded, so a branch that failed (and was set empty below) is
        // fetched again on its next expand.
        if (node.Children != null && node.Children.Any())
            return; // Already loaded

        try
        {
            node.Children = await FolderAppService.GetChildrenAsync(node.Id, node.Path);
            StateHasChanged();
        }
        catch (Exception ex)
        {
            // The error is shown to the user, and the branch stays empty
            await HandleErrorAsync(ex);
            node.Children = new List<FolderTreeNodeDto>();
        }
    }

    private async Task HandleNodeSelect(FolderTreeNodeDto node)
    {
        await OnFolderSelected.InvokeAsync(node);
    }

    private async Task HandleNodeToggle(FolderTreeNodeDto node)
    {
        // Collapsing only flips the flag and keeps the loaded children; loading happens only when
        // expanding a node that reports HasChildren.
        node.IsExpanded = !node.IsExpanded;
        
        // Lazy load children when expanding
        if (node.IsExpanded && node.HasChildren)
        {
            if (node.Children == null || !node.Children.Any())
            {
                await LoadChildrenAsync(node);
            }
        }
        
        StateHasChanged();
    }
}
