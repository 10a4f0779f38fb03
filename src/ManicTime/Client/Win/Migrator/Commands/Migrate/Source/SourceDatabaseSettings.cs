namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source
{
    /// <summary>
    /// Settings read from the source database, held as given.
    /// </summary>
    public class SourceDatabaseSettings
    {
        private readonly string _databaseId;
        private readonly string _instanceName;
        /// <summary>
        /// Null means it is not known whether the instance name is the default.
        /// </summary>
        private readonly bool? _isDefaultInstanceName;

        /// <summary>
        /// Id of database.
        /// </summary>
        public string DatabaseId => _databaseId;

        /// <summary>
        /// Name of instance.
        /// </summary>
        public string InstanceName => _instanceName;

        /// <summary>
        /// True if instance name is default.
        /// </summary>
        public bool? IsDefaultInstanceName => _isDefaultInstanceName;

        public string UserName { get; set; }

        /// <summary>
        /// Null means it is not known whether the account is shared.
        /// </summary>
        public bool? IsSharedAccount { get; set; }

        public object ClientSettings { get; set; }

        public SourceDatabaseSettings( string databaseId, string instanceName, bool? isDefaultInstanceName )
        {
            _databaseId = databaseId;
            this._instanceName = instanceName;
            this._isDefaultInstanceName = isDefaultInstanceName;
        }
    }
}
