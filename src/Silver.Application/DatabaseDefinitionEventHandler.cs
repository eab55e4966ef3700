namespace Silver.Application
{

    #region Class AppHelp

    /// <summary>
    /// Delegate for database definition query events
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="args"></param>
    public delegate void DatabaseDefinitionEventHandler(object sender, DatabaseDefinitionEventArgs args);

    #endregion Class AppHelp

}
