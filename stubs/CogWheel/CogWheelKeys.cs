// Stand-in for the CogWheel Master System / Game Gear emulator core: a plain console that draws a marker; not the real emulator.

namespace SonicJewels.CogWheel
{
    /// <summary>The console's input keys.</summary>
    public enum CogWheelKeys
    {
        Up,
        Down,
        Left,
        Right,
        ButtonA,
        ButtonB,
        Start
    }
}
