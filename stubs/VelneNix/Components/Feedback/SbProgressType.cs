// Stand-in for the VelneNix progress types (only the value the module uses).
namespace ValdeRa.VelneNix.Components.Feedback;

public enum SbProgressType { Circular }
