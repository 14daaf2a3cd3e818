/*
 * Carries the ids of dragged files and folders plus the target folder id or path they were dropped
 * on.
 */
using System;
using System.Collections.Generic;

namespace ValdeRa.ZalnoLor.FileManager.Blazor.Components.FileManager;

public class DragDropEventArgs
{
    public List<Guid> FileIds { get; set; } = new();
    public List<Guid> FolderIds { get; set; } = new();
    public Guid? TargetFolderId { get; set; }
    public string? TargetPath { get; set; }
}
