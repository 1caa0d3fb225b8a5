using PhoneHost;
using SonicJewels;

/// <summary>
/// Starts the app on the phone stand-in: a tile's URI may be given ("/GamePage.xaml?Id=..."), and
/// each line of stdin is a user action (see README).
/// </summary>
public static class Program
{
    public static int Main(string[] args)
    {
        return Host.Run(() => new App(), args);
    }
}
