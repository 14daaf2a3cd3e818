// Stand-in for the VelneNix overlay enums (only the values the module uses).
namespace ValdeRa.VelneNix.Components.Overlays;

public enum SbDialogSize { Medium, Small, Large, FullScreen }

public enum SbDrawerPlacement { Left, Bottom }

public enum SbPlacement { Bottom, BottomEnd }
