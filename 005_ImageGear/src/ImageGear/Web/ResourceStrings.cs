namespace ImageGear.Web
{
    /// <summary>
    /// Resource table of the SQL image data provider and the image component data: configuration
    /// attribute names and values, messages and defaults.
    /// </summary>
    internal static class ResourceStrings
    {
        internal const string ConfigurationAttribute_Connection = "connectionStringName";
        internal const string ConfigurationAttribute_CommandText = "commandText";
        internal const string ConfigurationAttribute_ParamsStore = "parameterName";
        internal const string ConfigurationAttribute_CommandType = "commandType";
        internal const string ConfigurationAttribute_OutputColumnName = "outputColumnName";
        internal const string ConfigurationAttribute_ParamSize = "parameterSize";
        internal const string ConfigurationAttribute_ParamType = "parameterType";
        internal const string ConfigurationAttribute_EnableCache = "enableCache";
        internal const string ConfigurationAttribute_EnableQueryNotifications = "enableQueryNotifications";
        internal const string ConfigurationAttribute_DependOnService = "dependOnService";
        internal const string ConfigurationAttribute_CacheItemMaxSize = "cacheItemMaxSize";
        internal const string ConfigurationAttribute_ExpirationTime = "expirationTime";
        internal const string ConfigurationAttribute_StoreImagesInDatabase = "storeImagesInDatabase";
        internal const string ConfigurationAttribute_PageServerPath = "pageServerPath";
        internal const string ConfigurationAttribute_IdColumn = "idColumn";
        internal const string ConfigurationAttribute_PathColumn = "pathColumn";
        internal const string ConfigurationAttribute_ArtCommandType = "artCommandType";
        internal const string ConfigurationAttribute_ParamMode = "paramMode";
        internal const string ConfigurationAttribute_ValueColumn = "valueColumn";
        internal const string ConfigurationAttribute_TableName = "tableName";
        internal const string ConfigurationAttribute_LabelColumn = "labelColumn";
        internal const string ConfigurationAttribute_ArtParamSize = "artParameterSize";
        internal const string ConfigurationAttribute_ArtParamType = "artParameterType";
        internal const string ConfigurationAttributeValue_Text = "Text";
        internal const string ConfigurationAttributeValue_StoredProcedure = "StoredProcedure";
        internal const string ConfigurationAttributeErrMsg_AttributeNotSpecified = "The attribute '{0}' is not specified in the image data provider configuration.";
        internal const string ConfigurationAttributeErrMsg_AttributeNotValid = "The attribute '{0}' of the image data provider configuration has a value that is not valid.";
        internal const string ConfigurationAttributeErrMsg_AttributeNotValidExceptionMsg = "The attribute '{0}' of the image data provider configuration could not be read.";
        internal const string ConfigurationSettings_NullDocIdErrorMsg = "The document identifier is empty.{0}";
        internal const string ConfigurationSettings_NullPageLocation = "The folder given by '{0}' is empty.";
        internal const string ConfigurationSettings_PageNotFound = "The folder given by '{0}' does not exist.";
        internal const string ImageDataProviderConfigSettingErr_ParamMissingorIncorrect = "A parameter attribute of the image data provider configuration is missing or not valid.";
        internal const string ImageDataProvider_DocumentIDNotFound = "Document not found: ";
        internal const string SqlImageDataProvider_Description = "Image data provider that reads images through SQL Server.";
        internal const string SqlImageDataProvider_ErrMsgCacheEnable = "Caching could not be set up as the attribute '{0}' asks.";
        internal const string SqlImageDataProvider_ErrMsgParameter = "Failed to set the parameter ";
        internal const string SqlImageDataProvider_ErrMsgReadPage = "Failed to read the page: ";
        internal const string StringConstant_CurrentWorkingDirectory = "~";
        internal const string StringConstant_PageFileNameFormat = "{0}";
        internal const string StringConstant_DataProviderAttribute_MIMETypeVal = "image/jpeg";
        internal const string StringConstant_ImageCompression = "jpeg";
    }
}
