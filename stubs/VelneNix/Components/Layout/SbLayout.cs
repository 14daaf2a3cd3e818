// Stand-in for the VelneNix layout enums (only the values the module uses).
namespace ValdeRa.VelneNix.Components.Layout;

public enum SbStackDirection { Column, Row }

public enum SbAlign { Center }

public enum SbJustify { Center, End, SpaceBetween }
