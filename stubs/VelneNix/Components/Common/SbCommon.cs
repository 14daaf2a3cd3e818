// Stand-in for the VelneNix component library's shared enums (only the values the module uses).
namespace ValdeRa.VelneNix.Components.Common;

public enum SbColor { Default, Primary, Secondary, Success, Warning, Danger, Dark }

public enum SbSize { ExtraSmall, Small, ExtraLarge }
