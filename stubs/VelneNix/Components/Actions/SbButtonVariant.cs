// Stand-in for the VelneNix button variants (only the values the module uses).
namespace ValdeRa.VelneNix.Components.Actions;

public enum SbButtonVariant { Filled, Text }
