namespace MideTra
{
    /// <summary>
    /// The page App shows first; CheckAndSetMainPageAsync replaces it with the API settings page or
    /// the login page as soon as the saved settings are read.
    /// </summary>
    public class AppShell : Shell
    {
    }
}
