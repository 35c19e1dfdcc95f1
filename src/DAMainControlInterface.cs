namespace DupeAway
{
    /// <summary>
    /// A view that loads its content when it is opened and updates it after its marked tracks have
    /// been acted on.
    /// </summary>
    public interface DAMainControlInterface
    {
        void LoadContent();
        void UpdateContent();
    }
}
