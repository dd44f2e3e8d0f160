/*
 * Serves document images for a web application from SQL Server, after a provider-style Initialize
 * call has read a NameValueCollection of attributes. Initialize must run before GetImage. It
 * checks the required attributes and throws ConfigurationErrorsException when one is missing. It
 * also fills instance fields for the image query and caching, and static fields for a second
 * art-data storage layout. GetImage first looks in the ASP.NET cache by document identifier; on a
 * miss it runs the configured command with the identifier as its one parameter, then either reads
 * image bytes from a column or reads a page name and opens that file under a configured folder.
 * Because the parameter and art-data settings are static, all instances share them and the latest
 * Initialize overwrites them.
 */
using Annotations.Marks;
using App.Layout;

namespace ImageGear.Web.DataProviders
{
    using System;
    using System.Collections.Specialized;
    using System.Data;
    using System.Data.SqlClient;
    using System.Globalization;
    using System.Web;
    using System.IO;
    using System.ComponentModel;

    /// <summary>
    /// Provider that turns a document identifier into an image stream. The EditorBrowsable
    /// attribute hides it from editor member lists, so callers work with it through the
    /// ImageDataProvider base type.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public class SqlImageDataProvider : ImageDataProvider
    {
        /// <summary>
        /// Set from the enable-cache attribute. When false, GetImage neither reads from nor inserts
        /// into HttpContext.Cache.
        /// </summary>
        private bool useCache = false;
        /// <summary>
        /// Query notifications and the service flag are read as separate flags. Initialize combines
        /// them with useCache into useSqlDependency, which alone decides whether GetImage attaches
        /// a SqlCacheDependency.
        /// </summary>
        private bool enableQueryNotifications = false;
        /// <summary>
        /// When this is true together with useCache and enableQueryNotifications, Initialize calls
        /// SqlDependency.Start for the resolved connection string.
        /// </summary>
        private bool dependOnService = false;
        /// <summary>
        /// Becomes true after a successful SqlDependency.Start, or when notifications are on and
        /// the service flag is off. Any failure while starting resets it to false.
        /// </summary>
        private bool useSqlDependency = false;

        /// <summary>
        /// Name of an entry in the web.config connectionStrings section, not a connection string
        /// itself. GetImage resolves it again on every cache miss.
        /// </summary>
        private string connStrKey = String.Empty;
        /// <summary>
        /// Run as given with one parameter named by _DefaultConfigurationStore. commandTypeVal
        /// decides whether it is sent as text or as a stored procedure name.
        /// </summary>
        private string commandText = String.Empty;
        private string commandTypeName = String.Empty;
        /// <summary>
        /// Column read from the first result row. It holds raw bytes when images live in the
        /// database, otherwise a page name used to build a file name.
        /// </summary>
        private string outputColumnName = String.Empty;

        private string name = "SqlImageDataProvider";
        /// <summary>
        /// 1 selects CommandType.Text and 2 selects CommandType.StoredProcedure. A missing or
        /// unrecognised configured value falls back to 1.
        /// </summary>
        private int commandTypeVal = 1;
        /// <summary>
        /// Upper bound in bytes for a cached image, configured in kilobytes. An attribute of 256
        /// becomes 256 * 1024 = 262144 bytes; the default is 524288.
        /// </summary>
        private long cacheItemMaxSize = 512 * 1024;
        /// <summary>
        /// Sliding expiration for cache entries: each read within the window restarts it.
        /// </summary>
        private int expirationTime = 5; // minutes
        private Logger logger = Logger.GetInstance();
        /// <summary>
        /// True reads image bytes from outputColumnName. False reads files from pageServerPath,
        /// which must then be configured.
        /// </summary>
        private bool imagesInDatabase = true;
        /// <summary>
        /// Physical folder holding page files. Filled only when imagesInDatabase is false.
        /// </summary>
        private string pageServerPath = String.Empty;

        public SqlImageDataProvider() : base()
        {
        }

        //set default values for the following variables:
        private static string _DefaultConfigurationStore = String.Empty;
        /// <summary>
        /// These statics are shared by every instance and overwritten by each Initialize call;
        /// other code in the assembly reads them through the internal Get methods below. Until
        /// Initialize runs they hold empty strings, zero sizes, SqlDbType.Udt and mode 1.
        /// </summary>
        private static int _DefaultConfigurationParameterSize = 0;
        private static SqlDbType _DefaultConfigurationParameterType = System.Data.SqlDbType.Udt;
        /// <summary>
        /// True only when both a parameter size and a recognised parameter type were configured.
        /// GetImage then adds a typed, sized parameter instead of one built from the string.
        /// </summary>
        private static bool _ParameterSizeIsSet = false;
        private static string _DefaultConfigurationIdColumnName = String.Empty;
        private static string _DefaultConfigurationPathColumnName = String.Empty;
        private static string _DefaultConfigurationCommandModeStr = String.Empty;
        /// <summary>
        /// Uses the same coding as commandTypeVal (1 text, 2 stored procedure), but is set from the
        /// art command type attribute.
        /// </summary>
        private static int _DefaultConfigurationCommandMode = 1;
        private static string _DefaultConfigurationTableName = String.Empty;
        private static int _DefaultConfigurationParameterSizeOverride = 0;
        /// <summary>
        /// Art-data counterpart of _ParameterSizeIsSet, set from the art parameter size and type
        /// attributes.
        /// </summary>
        private static bool _UseParameterSizeOverride = false;
        private static SqlDbType _DefaultConfigurationParameterTypeOverride = System.Data.SqlDbType.Udt;
        private static string _DefaultConfigurationValueColumnName = String.Empty;
        private static string _DefaultConfigurationParamModeStr = String.Empty;
        private static int _DefaultConfigurationParamMode = 1;
        private static string _DefaultConfigurationLabelColumnName = String.Empty;

        /// <summary>
        /// Returns the name passed to Initialize, or the class name if Initialize has not run.
        /// </summary>
        public override string Name
        {
            get
            {
                return this.name;
            }
        }
        public override string Description
        {
            get
            {
                return ResourceStrings.SqlImageDataProvider_Description;
            }
        }

        /// <summary>
        /// Returns the configured name of the parameter carrying the document identifier. GetImage
        /// uses the same name and puts it into parameter error messages.
        /// </summary>
        internal static string GetParameterName()
        {
            return _DefaultConfigurationStore;
        }

        /// <summary>
        /// Zero until a size attribute is parsed. The value is kept even when the type is later
        /// rejected and _ParameterSizeIsSet is cleared.
        /// </summary>
        internal static int GetParameterSize()
        {
            return _DefaultConfigurationParameterSize;
        }

        /// <summary>
        /// Returns the main parameter type, not the art-data override type. Stays Udt until a type
        /// attribute matches.
        /// </summary>
        internal static SqlDbType GetParameterType()
        {
            return _DefaultConfigurationParameterType;
        }

        internal static string GetIdColumnName()
        {
            return _DefaultConfigurationIdColumnName;
        }

        internal static string GetPathColumnName()
        {
            return _DefaultConfigurationPathColumnName;
        }

        /// <summary>
        /// Returns 1 for text or 2 for stored procedure, as read from the art command type
        /// attribute.
        /// </summary>
        internal static int GetCommandModeCode()
        {
            return _DefaultConfigurationCommandMode;
        }

        internal static string GetTableName()
        {
            return _DefaultConfigurationTableName;
        }

        internal static string GetLabelColumnName()
        {
            return _DefaultConfigurationLabelColumnName;
        }

        internal static string GetValueColumnName()
        {
            return _DefaultConfigurationValueColumnName;
        }

        /// <summary>
        /// Returns 1 or 2, compared against the same text and stored-procedure constants as the
        /// command type attributes.
        /// </summary>
        internal static int GetParamModeCode()
        {
            return _DefaultConfigurationParamMode;
        }

        /// <summary>
        /// True only if ConfigureArtDataStorage parsed an art parameter size and also matched an
        /// art parameter type.
        /// </summary>
        internal static bool GetUseParameterSizeOverride()
        {
            return _UseParameterSizeOverride;
        }

        /// <summary>
        /// Reads settings in a fixed order. A missing connection key, command text, parameter name
        /// or output column throws ConfigurationErrorsException, while command type, caching and
        /// expiry fall back to defaults. Static fields are assigned as they are read, so a throw
        /// part way through leaves some statics from this call and the rest from an earlier one.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public override void Initialize(string name, NameValueCollection config)
        {
            base.Initialize(name, config);
            // Stored after base initialization so the Name property returns the configured name.
            this.name = name;

            // configure the connection string
            this.connStrKey = config[ResourceStrings.ConfigurationAttribute_Connection];
            // Without a connection key GetImage has no way to reach the database, so a missing key
            // fails here.
            if (String.IsNullOrEmpty(this.connStrKey))
            {
                string msg = String.Format(CultureInfo.InvariantCulture, ResourceStrings.ConfigurationAttributeErrMsg_AttributeNotSpecified, ResourceStrings.ConfigurationAttribute_Connection);
                this.logger.TraceError(2, msg);
                throw new System.Configuration.ConfigurationErrorsException(ResourceStrings.ConfigurationAttributeErrMsg_AttributeNotSpecified);
            }
            // configure the commandtext
            this.commandText = config[ResourceStrings.ConfigurationAttribute_CommandText];
            if (String.IsNullOrEmpty(this.commandText))
            {
                string msg = String.Format(CultureInfo.InvariantCulture, ResourceStrings.ConfigurationAttributeErrMsg_AttributeNotSpecified, ResourceStrings.ConfigurationAttribute_CommandText);
                this.logger.TraceError(-2, msg);
                throw new System.Configuration.ConfigurationErrorsException(ResourceStrings.ConfigurationAttributeErrMsg_AttributeNotSpecified);
            }
            // configure the store for the parameter holding the document Identifier
            _DefaultConfigurationStore = config[ResourceStrings.ConfigurationAttribute_ParamsStore];
            if (String.IsNullOrEmpty(_DefaultConfigurationStore))
            {
                string msg = String.Format(CultureInfo.InvariantCulture, ResourceStrings.ConfigurationAttributeErrMsg_AttributeNotSpecified, ResourceStrings.ConfigurationAttribute_ParamsStore);
                this.logger.TraceError(2, msg);
                throw new System.Configuration.ConfigurationErrorsException(ResourceStrings.ConfigurationAttributeErrMsg_AttributeNotSpecified);
            }
            // configure the command type
            this.commandTypeName = config[ResourceStrings.ConfigurationAttribute_CommandType];
            // Command type is optional: a missing value is logged and treated as text.
            if (String.IsNullOrEmpty(this.commandTypeName))
            {
                string msg = String.Format(CultureInfo.InvariantCulture, ResourceStrings.ConfigurationAttributeErrMsg_AttributeNotSpecified, ResourceStrings.ConfigurationAttribute_CommandType);
                this.logger.TraceError(8, msg);
                this.commandTypeName = ResourceStrings.ConfigurationAttributeValue_Text;
            }
            // The comparison is exact and case-sensitive after trimming. A value equal to the
            // stored-procedure constant apart from surrounding spaces sets 2; a value that differs
            // in case is logged and treated as text.
            if (this.commandTypeName.Trim().Equals(ResourceStrings.ConfigurationAttributeValue_Text))
            {
                this.commandTypeVal = 1;
            }
            else if (this.commandTypeName.Trim().Equals(ResourceStrings.ConfigurationAttributeValue_StoredProcedure))
            {
                this.commandTypeVal = 2;
            }
            else
            {
                string msg = String.Format(CultureInfo.InvariantCulture, ResourceStrings.ConfigurationAttributeErrMsg_AttributeNotValid, ResourceStrings.ConfigurationAttribute_CommandType);
                this.logger.TraceError(8, msg);
                this.commandTypeVal = 1;
                this.commandTypeName = ResourceStrings.ConfigurationAttributeValue_Text;
            }
            // configure the column holding the image data
            this.outputColumnName = config[ResourceStrings.ConfigurationAttribute_OutputColumnName];
            if (String.IsNullOrEmpty(this.outputColumnName))
            {
                string msg = String.Format(CultureInfo.InvariantCulture, ResourceStrings.ConfigurationAttributeErrMsg_AttributeNotSpecified, ResourceStrings.ConfigurationAttribute_OutputColumnName);
                this.logger.TraceError(2, msg);
                throw new System.Configuration.ConfigurationErrorsException(ResourceStrings.ConfigurationAttributeErrMsg_AttributeNotSpecified);
            }
            // configure the size of the parameter holding the document Identifier
            if (!String.IsNullOrEmpty(config[ResourceStrings.ConfigurationAttribute_ParamSize]))
            {
                _DefaultConfigurationParameterSize = Convert.ToInt32(config[ResourceStrings.ConfigurationAttribute_ParamSize], System.Globalization.CultureInfo.InvariantCulture);
                _ParameterSizeIsSet = true;
            }
            // configure the parameter type
            if (_ParameterSizeIsSet)
            {
                if (!String.IsNullOrEmpty(config[ResourceStrings.ConfigurationAttribute_ParamType]))
                {
                    string value = config[ResourceStrings.ConfigurationAttribute_ParamType];
                    Boolean ParamTypeFound = false;
                    SqlDbType colType = System.Data.SqlDbType.Udt;

                    // Scans every SqlDbType name. IndexOf is a case-insensitive substring test,
                    // but the inner Equals is case-sensitive, so only an exact name such as
                    // NVarChar matches; nvarchar passes the first test, fails the second, and ends
                    // in the throw below.
                    foreach (SqlDbType dbType in Enum.GetValues(typeof(SqlDbType)))
                    {
                        if ((dbType).ToString().IndexOf(value, StringComparison.OrdinalIgnoreCase) >= 0)
                        {
                            string dbTypeName = (dbType).ToString();
                            if (dbTypeName.Equals(value))
                            {
                                colType = dbType;
                                ParamTypeFound = true;
                                break;
                            }
                        }
                    }
                    if (ParamTypeFound)
                    {
                        _DefaultConfigurationParameterType = colType;
                    }
                    else
                    {
                        _ParameterSizeIsSet = false;
                        string msg = String.Format(CultureInfo.InvariantCulture, ResourceStrings.ConfigurationAttributeErrMsg_AttributeNotSpecified, ResourceStrings.ConfigurationAttribute_ParamType);
                        logger.TraceError(8, msg);
                        throw new System.Configuration.ConfigurationErrorsException(ResourceStrings.ImageDataProviderConfigSettingErr_ParamMissingorIncorrect);
                    }
                }
                else
                {
                    _ParameterSizeIsSet = false;
                }
            }

            // The boolean attributes below accept what Convert.ToBoolean accepts: True or False in
            // any case, with surrounding spaces. Any other text is caught and the flag becomes
            // false.
            string useCacheValue = config[ResourceStrings.ConfigurationAttribute_EnableCache];
            if (String.IsNullOrEmpty(useCacheValue))
            {
                this.useCache = false;
            }
            else
            {
                try
                {
                    this.useCache = Convert.ToBoolean(useCacheValue, System.Globalization.CultureInfo.InvariantCulture);
                }
                catch (Exception E)
                {
                    string msg = E.Message;
                    this.useCache = false;
                }
            }

            string useQueryNotificationsValue = config[ResourceStrings.ConfigurationAttribute_EnableQueryNotifications];
            if (String.IsNullOrEmpty(useQueryNotificationsValue))
            {
                this.enableQueryNotifications = false;
            }
            else
            {
                try
                {
                    this.enableQueryNotifications = Convert.ToBoolean(useQueryNotificationsValue, System.Globalization.CultureInfo.InvariantCulture);
                }
                catch (Exception E)
                {
                    string msg = E.Message;
                    this.enableQueryNotifications = false;
                }
            }
            string dependOnServiceValue = config[ResourceStrings.ConfigurationAttribute_DependOnService];
            if (String.IsNullOrEmpty(dependOnServiceValue))
            {
                this.dependOnService = false;
            }
            else
            {
                try
                {
                    this.dependOnService = Convert.ToBoolean(dependOnServiceValue, System.Globalization.CultureInfo.InvariantCulture);
                }
                catch (Exception E)
                {
                    string msg = E.Message;
                    this.dependOnService = false;
                }
            }

            // SqlDependency.Start opens the notification listener for the connection string. It
            // runs only when caching, query notifications and the service flag are all on.
            if (this.useCache && this.enableQueryNotifications && this.dependOnService)
            {
                try
                {
                    if (!String.IsNullOrEmpty(this.connStrKey))
                    {
                        // The key must name an entry in connectionStrings. An unknown key makes
                        // the indexer return null, and the resulting exception lands in the catch,
                        // which turns notifications off.
                        SqlDependency.Start(System.Web.Configuration.WebConfigurationManager.ConnectionStrings[this.connStrKey].ConnectionString);
                        this.useSqlDependency = true;
                    }
                    else
                    {
                        this.enableQueryNotifications = false;
                        this.dependOnService = false;
                        this.useSqlDependency = false;
                    }
                }
                catch (Exception E)
                {
                    string msg = E.Message;
                    logger.TraceError(8, String.Format(CultureInfo.InvariantCulture, ResourceStrings.SqlImageDataProvider_ErrMsgCacheEnable, ResourceStrings.ConfigurationAttribute_EnableCache));
                    this.enableQueryNotifications = false;
                    this.dependOnService = false;
                    this.useSqlDependency = false;
                }
            }
            // A missing or unparsable size keeps the 512 KB default. For example, "1024" gives
            // 1048576 bytes.
            string cacheItemSizeValue = config[ResourceStrings.ConfigurationAttribute_CacheItemMaxSize];
            if (!String.IsNullOrEmpty(cacheItemSizeValue))
            {
                try
                {
                    this.cacheItemMaxSize = Convert.ToInt64(cacheItemSizeValue, System.Globalization.CultureInfo.InvariantCulture) * 1024;
                }
                catch (Exception E)
                {
                    string msg = E.Message;
                    this.cacheItemMaxSize = 512 * 1024;
                }
            }
            else
            {
                this.cacheItemMaxSize = 512 * 1024;
            }
            // Expiration in minutes. Missing or unparsable text gives 5.
            string expirationTimeValue = config[ResourceStrings.ConfigurationAttribute_ExpirationTime];
            if (!String.IsNullOrEmpty(expirationTimeValue))
            {
                try
                {
                    this.expirationTime = Convert.ToInt32(expirationTimeValue, System.Globalization.CultureInfo.InvariantCulture);
                }
                catch (Exception E)
                {
                    string msg = E.Message;
                    this.expirationTime = 5; //minutes
                }
            }
            else
            {
                this.expirationTime = 5; //minutes
            }

            // Runs after the Start block, so a failed Start, which cleared
            // enableQueryNotifications, cannot switch useSqlDependency back on. With notifications
            // on and the service flag off, dependencies are used without calling Start here.
            if (this.enableQueryNotifications && !this.dependOnService)
            {
                this.useSqlDependency = true;
            }

            // configure where the images are stored
            string imagesInDatabaseValue = config[ResourceStrings.ConfigurationAttribute_StoreImagesInDatabase];
            if (String.IsNullOrEmpty(imagesInDatabaseValue))
            {
                this.imagesInDatabase = true;
            }
            else
            {
                try
                {
                    this.imagesInDatabase = Convert.ToBoolean(imagesInDatabaseValue, System.Globalization.CultureInfo.InvariantCulture);
                }
                catch (Exception E)
                {
                    string msg = E.Message;
                    this.imagesInDatabase = true;
                }
            }

            if (!this.imagesInDatabase)
            {
                string pageServerPathValue = config[ResourceStrings.ConfigurationAttribute_PageServerPath];
                if (String.IsNullOrEmpty(pageServerPathValue))
                {
                    string msg = String.Format(CultureInfo.InvariantCulture, ResourceStrings.ConfigurationAttributeErrMsg_AttributeNotSpecified, ResourceStrings.ConfigurationAttribute_PageServerPath);
                    this.logger.TraceError(2, msg);
                    throw new System.Configuration.ConfigurationErrorsException(ResourceStrings.ConfigurationAttributeErrMsg_AttributeNotSpecified);
                }
                // A path beginning with the current-directory marker is resolved through the
                // current request's MapPath. That call throws outside a request, which is reported
                // as an invalid attribute.
                if (pageServerPathValue.StartsWith(ResourceStrings.StringConstant_CurrentWorkingDirectory, StringComparison.Ordinal))
                {
                    // can only test this if there is a current working directory (like in the web)
                    try
                    {
                        this.pageServerPath = HttpContext.Current.Request.MapPath(pageServerPathValue);
                    }
                    catch (Exception)
                    {
                        string msg = String.Format(CultureInfo.InvariantCulture, ResourceStrings.ConfigurationAttributeErrMsg_AttributeNotValid, ResourceStrings.ConfigurationAttribute_PageServerPath);
                        this.logger.TraceError(2, msg);
                        throw new System.Configuration.ConfigurationErrorsException(msg);
                    }
                }
                else
                {
                    // Any other value is taken as a physical path and must already exist as a
                    // directory, so a missing folder fails at startup rather than on the first
                    // image request.
                    this.pageServerPath = pageServerPathValue;

                    if (String.IsNullOrEmpty(this.pageServerPath))
                    {
                        String msg = String.Format(CultureInfo.InvariantCulture, ResourceStrings.ConfigurationSettings_NullPageLocation, ResourceStrings.ConfigurationAttribute_PageServerPath);
                        logger.TraceError(2, msg);
                        throw new System.Configuration.ConfigurationErrorsException(msg);
                    }
                    if (!System.IO.Directory.Exists(this.pageServerPath))
                    {
                        String msg = String.Format(CultureInfo.InvariantCulture, ResourceStrings.ConfigurationSettings_PageNotFound, ResourceStrings.ConfigurationAttribute_PageServerPath);
                        logger.TraceError(2, msg);
                        throw new System.Configuration.ConfigurationErrorsException(msg);
                    }
                }
            }
            // Art-data settings are read last, so the static art fields change only after every
            // earlier check has passed.
            this.ConfigureArtDataStorage(config);
        }

        /// <summary>
        /// Returns a readable stream for the identifier. It returns null when the identifier is
        /// empty, no row is found, or a query or file read fails, but rethrows parameter setup
        /// errors as InvalidOperationException. Only the first result row is read. A cache hit
        /// skips the database, so a cached image is served until its entry expires or, with a SQL
        /// dependency, its data changes.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public override Stream GetImage(string documentIdentifier)
        {
            if (String.IsNullOrEmpty(documentIdentifier))
            {
                int traceValue = -1;
                string msg = String.Format(CultureInfo.InvariantCulture, ResourceStrings.ConfigurationSettings_NullDocIdErrorMsg, String.Empty);
                logger.TraceError(traceValue, msg);
                return null;
            }
            System.IO.MemoryStream memStream = null;
            ImageBuffer cache = null;
            // Because of the performance they offer, we always use data reader objects rather than result sets to retrieve a read-only single forward-only stream of rows from our database
            if ((System.Web.HttpContext.Current != null) && (this.useCache))
            {
                // The cache key is the raw identifier, in the same application cache as every
                // other entry.
                cache = (ImageBuffer)System.Web.HttpContext.Current.Cache.Get(documentIdentifier);
            }
            if (cache != null)
            {
                // Each hit wraps the cached bytes in a new MemoryStream, so every caller gets its
                // own read position.
                memStream = new System.IO.MemoryStream(cache.GetBuffer());
                return memStream;
            }
            else
            {
                // The using block disposes the connection on every exit path. The explicit Close
                // calls below close it earlier, before returning or opening a file.
                using (SqlConnection sqlConn = new SqlConnection(System.Web.Configuration.WebConfigurationManager.ConnectionStrings[this.connStrKey].ConnectionString))
                {
                    bool connectionOpen = false;
                    sqlConn.Open();
                    connectionOpen = true;
                    SqlCommand sqlCmd = sqlConn.CreateCommand();
                    if (this.commandTypeVal == 2)
                    {
                        sqlCmd.CommandType = System.Data.CommandType.StoredProcedure;
                    }
                    else
                    { // default is CommandType.Text
                        sqlCmd.CommandType = System.Data.CommandType.Text;
                    }

                    sqlCmd.CommandText = this.commandText;
                    try
                    {
                        // Typed path: the parameter gets the configured SqlDbType and size, and
                        // its value comes from SqlParameterValue.GetConvertedValue for that type.
                        if (_ParameterSizeIsSet)
                        {
                            sqlCmd.Parameters.Add(_DefaultConfigurationStore, _DefaultConfigurationParameterType, _DefaultConfigurationParameterSize);
                            sqlCmd.Parameters[_DefaultConfigurationStore].SqlValue = new SqlParameterValue(_DefaultConfigurationParameterType, documentIdentifier).GetConvertedValue();
                        }
                        else
                        {
                            // Untyped path: the parameter is built from the string first, then its
                            // SqlValue is replaced by the value converted for
                            // _DefaultConfigurationParameterType.
                            SqlParameter sqlParam = new SqlParameter(_DefaultConfigurationStore, (object)documentIdentifier);
                            sqlParam.SqlValue = new SqlParameterValue(_DefaultConfigurationParameterType, documentIdentifier).GetConvertedValue();
                            sqlCmd.Parameters.Add(sqlParam);
                        }
                    }
                    catch (Exception E)
                    {
                        if (connectionOpen)
                        {
                            sqlConn.Close();
                            connectionOpen = false;
                        }
                        String msg = String.Format(CultureInfo.InvariantCulture, ResourceStrings.SqlImageDataProvider_ErrMsgParameter + GetParameterName() + " : " + E.Message);
                        throw new System.InvalidOperationException(msg);
                    }
                    if (this.imagesInDatabase)
                    {
                        try
                        {
                            System.Data.SqlClient.SqlDataReader sqlDataRdr = sqlCmd.ExecuteReader();
                            // HasRows false means the identifier has no row, which is logged and
                            // returns null. The column is cast with as, so a DBNull or non-binary
                            // value gives a null buffer; the MemoryStream constructor then throws,
                            // and the catch turns that into a null result.
                            if (sqlDataRdr.HasRows)
                            {
                                sqlDataRdr.Read();
                                cache = new ImageBuffer();
                                cache.SetBuffer(sqlDataRdr.GetValue(sqlDataRdr.GetOrdinal(this.outputColumnName)) as byte[]);
                                memStream = new System.IO.MemoryStream(cache.GetBuffer());
                                if ((System.Web.HttpContext.Current != null) && (this.useCache))
                                {
                                    // With a SQL dependency, the entry is evicted when the
                                    // command's results change, and only buffers up to
                                    // cacheItemMaxSize are stored. Without one, the entry is
                                    // inserted with sliding expiration only and no size check.
                                    if ((this.useSqlDependency) && (System.Web.HttpContext.Current != null))
                                    {
                                        if (cache.GetBuffer().LongLength <= this.cacheItemMaxSize)
                                        {
                                            System.Web.Caching.SqlCacheDependency sqlDependency = new System.Web.Caching.SqlCacheDependency(sqlCmd);
                                            // DateTime.MaxValue means no absolute expiration, so
                                            // only the sliding window of expirationTime minutes
                                            // and the dependency remove the entry.
                                            System.Web.HttpContext.Current.Cache.Insert(documentIdentifier, cache, sqlDependency, System.DateTime.MaxValue, System.TimeSpan.FromMinutes(this.expirationTime));
                                        }
                                    }
                                    else
                                    {
                                        System.Web.HttpContext.Current.Cache.Insert(documentIdentifier, cache, null, System.DateTime.MaxValue, System.TimeSpan.FromMinutes(this.expirationTime));
                                    }
                                }
                            }
                            else
                            {
                                int traceValueRows = 2;
                                string msgRows = String.Format(CultureInfo.InvariantCulture, ResourceStrings.ImageDataProvider_DocumentIDNotFound + documentIdentifier);
                                Logger.GetInstance().TraceError(traceValueRows, msgRows);
                                return null;
                            }
                            if (connectionOpen)
                            {
                                sqlConn.Close();
                                connectionOpen = false;
                            }
                            return memStream;
                        }
                        catch (Exception E)
                        {
                            if (connectionOpen)
                            {
                                sqlConn.Close();
                                connectionOpen = false;
                            }
                            int traceValueRows = 2;
                            string msgRows = String.Format(CultureInfo.InvariantCulture, ResourceStrings.ImageDataProvider_DocumentIDNotFound + E.Message);
                            logger.TraceError(traceValueRows, msgRows);
                            return null;
                        }
                    }
                    else
                    {
                        // File mode: the output column holds a page name, which is formatted into
                        // a file name under pageServerPath.
                        System.IO.Stream pageStream = null;
                        string fileName = String.Empty;
                        try
                        {
                            System.Data.SqlClient.SqlDataReader sqlDataRdr = sqlCmd.ExecuteReader();
                            if (sqlDataRdr.HasRows)
                            {
                                sqlDataRdr.Read();
                                // A DBNull column gives a null page name, which String.Format
                                // treats as empty.
                                string pageName = sqlDataRdr.IsDBNull(sqlDataRdr.GetOrdinal(this.outputColumnName)) ? null : sqlDataRdr[this.outputColumnName].ToString();
                                fileName = String.Format(CultureInfo.InvariantCulture, ResourceStrings.StringConstant_PageFileNameFormat, pageName);
                            }
                            else
                            {
                                int traceValue = 0;
                                string msg = String.Format(CultureInfo.InvariantCulture, ResourceStrings.ConfigurationAttributeErrMsg_AttributeNotSpecified, this.outputColumnName);
                                Logger.GetInstance().TraceError(traceValue, msg);
                            }
                            // The connection is closed before the file is opened, so file I/O does
                            // not hold a database connection.
                            if (connectionOpen)
                            {
                                sqlConn.Close();
                                connectionOpen = false;
                            }
                            if (!String.IsNullOrEmpty(fileName))
                            {
                                string pageTracerPath = System.IO.Path.Combine(this.pageServerPath, fileName);
                                pageStream = new System.IO.FileStream(pageTracerPath, System.IO.FileMode.Open, System.IO.FileAccess.Read);
                                // Files up to cacheItemMaxSize are copied whole into a buffer and
                                // cached. Seeking back to 0 lets the caller read the stream from
                                // the start after this copy.
                                if ((this.useCache) && (pageStream.Length <= this.cacheItemMaxSize))
                                {
                                    cache = new ImageBuffer();
                                    cache.SetBuffer(new byte[pageStream.Length]);
                                    pageStream.Read(cache.GetBuffer(), 0, Convert.ToInt32(pageStream.Length));
                                    pageStream.Seek(0, System.IO.SeekOrigin.Begin);
                                    System.Web.HttpContext.Current.Cache.Insert(documentIdentifier, cache, null, System.DateTime.MaxValue, System.TimeSpan.FromMinutes(this.expirationTime));
                                }
                            }
                            else
                            {
                                int traceValue = 0;
                                string msg = String.Format(CultureInfo.InvariantCulture, ResourceStrings.ConfigurationAttributeErrMsg_AttributeNotSpecified, this.outputColumnName);
                                Logger.GetInstance().TraceError(traceValue, msg);
                            }
                        }
                        catch (Exception E)
                        {
                            if (connectionOpen)
                            {
                                sqlConn.Close();
                                connectionOpen = false;
                            }
                            int traceValue = 0;
                            string msg = String.Format(CultureInfo.InvariantCulture, ResourceStrings.SqlImageDataProvider_ErrMsgReadPage + E.Message);
                            Logger.GetInstance().TraceError(traceValue, msg);
                            return null;
                        }
                        // Null when no row or no file name was found; otherwise the still-open
                        // FileStream, which the caller owns.
                        return pageStream;
                    }
                }
            }
        }

        /// <summary>
        /// Creates a new SqlArtDataConnection on each call without passing any settings from this
        /// instance.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public override ArtDataConnection OpenArtData()
        {
            SqlArtDataConnection dataConn = new SqlArtDataConnection();

            return dataConn;

        }
        /// <summary>
        /// Reads the art-data attributes into the static fields returned by the internal Get
        /// methods. Id, path, value, table and label column names are required. Both mode
        /// attributes default to text when missing but throw when present and unrecognised, unlike
        /// the main command type, which logs and falls back to text.
        /// </summary>
        private void ConfigureArtDataStorage(System.Collections.Specialized.NameValueCollection ConfigurationCollection)
        {
            _DefaultConfigurationIdColumnName = ConfigurationCollection[ResourceStrings.ConfigurationAttribute_IdColumn];
            if (String.IsNullOrEmpty(_DefaultConfigurationIdColumnName))
            {
                if (!String.IsNullOrEmpty(this.connStrKey))
                {
                    _DefaultConfigurationIdColumnName = this.connStrKey;
                }
                else
                {
                    string msg = String.Format(CultureInfo.InvariantCulture, ResourceStrings.ConfigurationAttributeErrMsg_AttributeNotSpecified, ResourceStrings.ConfigurationAttribute_IdColumn);
                    logger.TraceError(2, msg);
                    throw new System.Configuration.ConfigurationErrorsException(ResourceStrings.ConfigurationAttributeErrMsg_AttributeNotSpecified);
                }
            }
            _DefaultConfigurationPathColumnName = ConfigurationCollection[ResourceStrings.ConfigurationAttribute_PathColumn];
            if (String.IsNullOrEmpty(_DefaultConfigurationPathColumnName))
            {
                string msg = String.Format(CultureInfo.InvariantCulture, ResourceStrings.ConfigurationAttributeErrMsg_AttributeNotSpecified, ResourceStrings.ConfigurationAttribute_PathColumn);
                logger.TraceError(2, msg);
                throw new System.Configuration.ConfigurationErrorsException(ResourceStrings.ConfigurationAttributeErrMsg_AttributeNotSpecified);
            }
            _DefaultConfigurationCommandModeStr = ConfigurationCollection[ResourceStrings.ConfigurationAttribute_ArtCommandType];
            if (String.IsNullOrEmpty(_DefaultConfigurationCommandModeStr))
            {
                string msg = String.Format(CultureInfo.InvariantCulture, ResourceStrings.ConfigurationAttributeErrMsg_AttributeNotSpecified, ResourceStrings.ConfigurationAttribute_ArtCommandType);
                logger.TraceError(8, msg);
                _DefaultConfigurationCommandModeStr = ResourceStrings.ConfigurationAttributeValue_Text;
            }
            // Uses the same trimmed, case-sensitive comparison as the main command type: text
            // gives 1, stored procedure gives 2.
            if (_DefaultConfigurationCommandModeStr.Trim().Equals(ResourceStrings.ConfigurationAttributeValue_Text))
            {
                _DefaultConfigurationCommandMode = 1;
            }
            else if (_DefaultConfigurationCommandModeStr.Trim().Equals(ResourceStrings.ConfigurationAttributeValue_StoredProcedure))
            {
                _DefaultConfigurationCommandMode = 2;
            }
            else
            {
                string msg = String.Format(CultureInfo.InvariantCulture, ResourceStrings.ConfigurationAttributeErrMsg_AttributeNotValid, ResourceStrings.ConfigurationAttribute_ArtCommandType);
                logger.TraceError(2, msg);
                throw new System.Configuration.ConfigurationErrorsException(ResourceStrings.ConfigurationAttributeErrMsg_AttributeNotValid);
            }
            // Parameter mode is compared against the same text and stored-procedure constants as
            // the command type.
            _DefaultConfigurationParamModeStr = ConfigurationCollection[ResourceStrings.ConfigurationAttribute_ParamMode];
            if (String.IsNullOrEmpty(_DefaultConfigurationParamModeStr))
            {
                string msg = String.Format(CultureInfo.InvariantCulture, ResourceStrings.ConfigurationAttributeErrMsg_AttributeNotSpecified, ResourceStrings.ConfigurationAttribute_ParamMode);
                logger.TraceError(8, msg);
                _DefaultConfigurationParamModeStr = ResourceStrings.ConfigurationAttributeValue_Text;
            }
            if (_DefaultConfigurationParamModeStr.Trim().Equals(ResourceStrings.ConfigurationAttributeValue_Text))
            {
                _DefaultConfigurationParamMode = 1;
            }
            else if (_DefaultConfigurationParamModeStr.Trim().Equals(ResourceStrings.ConfigurationAttributeValue_StoredProcedure))
            {
                _DefaultConfigurationParamMode = 2;
            }
            else
            {
                string msg = String.Format(CultureInfo.InvariantCulture, ResourceStrings.ConfigurationAttributeErrMsg_AttributeNotValid, ResourceStrings.ConfigurationAttribute_ParamMode);
                logger.TraceError(2, msg);
                throw new System.Configuration.ConfigurationErrorsException(ResourceStrings.ConfigurationAttributeErrMsg_AttributeNotValid);
            }
            _DefaultConfigurationValueColumnName = ConfigurationCollection[ResourceStrings.ConfigurationAttribute_ValueColumn];
            if (String.IsNullOrEmpty(_DefaultConfigurationValueColumnName))
            {
                string msg = String.Format(CultureInfo.InvariantCulture, ResourceStrings.ConfigurationAttributeErrMsg_AttributeNotSpecified, ResourceStrings.ConfigurationAttribute_ValueColumn);
                logger.TraceError(2, msg);
                throw new System.Configuration.ConfigurationErrorsException(ResourceStrings.ConfigurationAttributeErrMsg_AttributeNotSpecified);
            }
            _DefaultConfigurationTableName = ConfigurationCollection[ResourceStrings.ConfigurationAttribute_TableName];
            if (String.IsNullOrEmpty(_DefaultConfigurationTableName))
            {
                string msg = String.Format(CultureInfo.InvariantCulture, ResourceStrings.ConfigurationAttributeErrMsg_AttributeNotSpecified, ResourceStrings.ConfigurationAttribute_TableName);
                logger.TraceError(2, msg);
                throw new System.Configuration.ConfigurationErrorsException(ResourceStrings.ConfigurationAttributeErrMsg_AttributeNotSpecified);
            }
            _DefaultConfigurationLabelColumnName = ConfigurationCollection[ResourceStrings.ConfigurationAttribute_LabelColumn];
            if (String.IsNullOrEmpty(_DefaultConfigurationLabelColumnName))
            {
                string msg = String.Format(CultureInfo.InvariantCulture, ResourceStrings.ConfigurationAttributeErrMsg_AttributeNotSpecified, ResourceStrings.ConfigurationAttribute_LabelColumn);
                logger.TraceError(2, msg);
                throw new System.Configuration.ConfigurationErrorsException(ResourceStrings.ConfigurationAttributeErrMsg_AttributeNotSpecified);
            }

            // Unlike the main parameter size, a non-numeric art size is caught: it is logged and
            // the override stays off.
            if (!String.IsNullOrEmpty(ConfigurationCollection[ResourceStrings.ConfigurationAttribute_ArtParamSize]))
            {
                try
                {
                    _DefaultConfigurationParameterSizeOverride = Convert.ToInt32(ConfigurationCollection[ResourceStrings.ConfigurationAttribute_ArtParamSize], System.Globalization.CultureInfo.InvariantCulture);
                    _UseParameterSizeOverride = true;
                }
                catch (Exception)
                {
                    string msg = String.Format(CultureInfo.InvariantCulture, ResourceStrings.ConfigurationAttributeErrMsg_AttributeNotValidExceptionMsg, ResourceStrings.ConfigurationAttribute_ArtParamSize);
                    logger.TraceError(-1, msg);
                    _UseParameterSizeOverride = false;
                }
            }

            if (_UseParameterSizeOverride)
            {
                if (!String.IsNullOrEmpty(ConfigurationCollection[ResourceStrings.ConfigurationAttribute_ArtParamType]))
                {
                    string value = ConfigurationCollection[ResourceStrings.ConfigurationAttribute_ArtParamType];
                    Boolean ParamTypeFound = false;
                    SqlDbType colType = System.Data.SqlDbType.Udt;

                    // Here the match is a case-insensitive full-name comparison, so both NVarChar
                    // and nvarchar select SqlDbType.NVarChar.
                    foreach (SqlDbType dbType in Enum.GetValues(typeof(SqlDbType)))
                    {
                        if ((dbType).ToString().Equals(value, StringComparison.OrdinalIgnoreCase))
                        {
                            colType = dbType;
                            ParamTypeFound = true;
                            break;
                        }
                    }
                    if (ParamTypeFound)
                    {
                        _DefaultConfigurationParameterTypeOverride = colType;
                    }
                    else
                    {
                        // An unrecognised art type clears the override before throwing; a missing
                        // type only clears it.
                        _UseParameterSizeOverride = false;
                        string msg = String.Format(CultureInfo.InvariantCulture, ResourceStrings.ConfigurationAttributeErrMsg_AttributeNotValidExceptionMsg, ResourceStrings.ConfigurationAttribute_ArtParamType);
                        logger.TraceError(-1, msg);
                        throw new System.Configuration.ConfigurationErrorsException(ResourceStrings.ConfigurationAttributeErrMsg_AttributeNotValid);
                    }
                }
                else
                {
                    _UseParameterSizeOverride = false;
                }
            }

        }
    }
}
