namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Server
{
    /// <summary>
    /// A server the old client signed in to: its login from the Servers table, or its address and
    /// tag approval from the Server table (matched to SourceServerDocument by Guid).
    /// </summary>
    public class SourceServer
    {
        public SourceServer()
        {
        }

        public SourceServer(int id, string serverUrl, string username, string token, int loginMethod, string mtGoAccessToken, string mtGoAccessTokenExpiration, string mtGoRefreshToken)
        {
        }

        public string Guid { get; set; }
        public string PublicHost { get; set; }
        public string PrivateHost { get; set; }
        public string LoginPath { get; set; }
        public int Port { get; set; }
        public bool IsHttps { get; set; }
        public ApproveServerTagsType ApproveTags { get; set; }

        public static class ColumnNames
        {
            public const string Id = "Id";
            public const string ServerUrl = "ServerUrl";
            public const string Username = "Username";
            public const string Token = "Token";
            public const string LoginMethod = "LoginMethod";
            public const string MtGoAccessToken = "MtGoAccessToken";
            public const string MtGoAccessTokenExpiration = "MtGoAccessTokenExpiration";
            public const string MtGoRefreshToken = "MtGoRefreshToken";
        }
    }

    /// <summary>
    /// How a server's tags are approved; the stored number is kept as it is.
    /// </summary>
    public enum ApproveServerTagsType
    {
    }
}
