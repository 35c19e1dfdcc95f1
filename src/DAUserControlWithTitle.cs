namespace DupeAway
{
    /// <summary>
    /// A view whose title the main window shows while the view is on screen.
    /// </summary>
    public interface DAUserControlWithTitle
    {
        string WindowDisplayTitle();
    }
}
