namespace SampleApp
{
    /// <summary>
    /// Error handling coordination through application layers
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="readContent"></param>
    public delegate void NotifyErrorHandler(object sender, string readContent);
}
