namespace Silver.Core.Interfaces
{
    /// <summary>
    /// Translates a text of the application
    /// </summary>
    public interface ITranslation
    {
        string GetTranslation(string text, bool htmlEncode, bool javascriptEncode);
    }
}
