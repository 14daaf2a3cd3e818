// Stand-in for the VelneNix typography enums (only the values the module uses).
namespace ValdeRa.VelneNix.Components.Typography;

public enum SbTextVariant { Body, Caption }

public enum SbFontWeight { Normal, SemiBold }
