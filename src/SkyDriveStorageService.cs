/// <summary>
/// Enumerates animation directions and navigation actions; navigation also offers a refresh.
/// </summary>
public enum AnimationDirections
{
    Naviguation,
    GoBack
}

public enum SkyDriveNavigation
{
    Navigate,
    GoBack,
    Refresh
}
