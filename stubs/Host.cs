// The host program (example/, standing in for the Unity editor and player) drives the frame loop,
// the devices and the stand-in remote clients through the stand-ins' internal members.
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("Example")]
