namespace Silver.Application
{

    #region Delegate: DatabaseDefinitionEventHandler

    /// <summary>
    /// Delegate for database definition query events
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="args"></param>
    public delegate void DatabaseDefinitionEventHandler(object sender, DatabaseDefinitionEventArgs args);

    #endregion Delegate: DatabaseDefinitionEventHandler

}
