-- Stand-in for the old database's schema (SQL Server Compact .sdf), as SQLite.
-- The tables and columns that the source reader's queries of the migration's steps read.
-- Make an old database:  sqlite3 old.sdf < stubs/old-database.sql  then insert rows of one's own.
-- There is no password: the SQL Server Compact stand-in ignores it.
--
-- Column types use SQL Server Compact names, which Mono.Data.Sqlite reads back as:
--   int -> Int32, bit -> Boolean, tinyint -> Byte, float -> Double, datetime -> DateTime
--   (stored as text 'yyyy-MM-dd HH:mm:ss'), nvarchar/ntext -> String, image -> Byte[].
-- Computed columns (COUNT(*), IIF(...), sums) have no declared type and come back as Int64 or
-- Double. NULL comes back as DBNull.
-- Where two parts of the reader read one table with other columns, the table holds both sets.

-- Database settings, pinned tags, last active tag, last stopwatch tag, last timer durations:
-- JSON values by key.
CREATE TABLE [ClientConfiguration] (
    [ConfigurationKey] nvarchar(256) NOT NULL PRIMARY KEY,
    [ConfigurationValue] ntext
);

-- Key/value settings: pomodoro tag, recent searches, QuickBooks export, other setting values.
CREATE TABLE [ApplicationSettings] (
    [Name] nvarchar(256) NOT NULL PRIMARY KEY,
    [Value] ntext
);

CREATE TABLE [Timelines] (
    [Id] int NOT NULL PRIMARY KEY,
    [Key] nvarchar(256),
    [Name] nvarchar(256),
    [Color] int,
    [Position] int,
    [ShortcutGroupId] int,
    [Description] nvarchar(256),
    [Type] int,
    [TimelineIcon] image,
    [DataSourceId] int,
    [DataSourceTypeId] int,
    [OriginalTimelineId] int,
    [IsReadonly] bit
);

-- Folders of a timeline.
CREATE TABLE [TimelineDefinitions] (
    [Id] int NOT NULL PRIMARY KEY,
    [TimelineId] int NOT NULL,
    [Position] int,
    [Key] nvarchar(256),
    [Name] nvarchar(256),
    [Pattern] nvarchar(256),
    [BackgroundColor] int,
    [ApplicationName] nvarchar(256),
    [Caption] nvarchar(256)
);

-- Groups.
CREATE TABLE [Categories] (
    [Id] int NOT NULL PRIMARY KEY,
    [Key] nvarchar(256),
    [Name] nvarchar(256),
    [BackgroundColor] int,
    [Position] int
);

-- Group lists: one row per group (EntryId) in a list (ShortcutGroupId).
CREATE TABLE [ShortcutCategories] (
    [ShortcutGroupId] int NOT NULL,
    [EntryId] int NOT NULL,
    [Position] int
);

-- Activities: one table per timeline, named Entries<Timelines.Id>. For a timeline with Id 2,
-- make [Entries2] with the same columns as [Entries1] below. [CategoryId] is the group's Id.
CREATE TABLE [Entries1] (
    [Id] int NOT NULL PRIMARY KEY,
    [Start] datetime,
    [End] datetime,
    [Duration] int,
    [Caption] nvarchar(4000),
    [DocumentPath] nvarchar(4000),
    [ApplicationName] nvarchar(256),
    [Comment] ntext,
    [ApplicationInfo] ntext,
    [CategoryId] int,
    [TimeImported] datetime,
    [DataStreamsVersion] int
);

CREATE TABLE [Statistics] (
    [Name] nvarchar(256),
    [Plugin] nvarchar(256),
    [Interval] int,
    [Starts] int,
    [Period] int,
    [PeriodType] int,
    [GroupName] nvarchar(256),
    [ViewStyle] int,
    [Position] int,
    [OffsetMonths] int,
    [OffsetYears] int,
    [Selections] ntext,
    [Note] ntext,
    [IsTop] bit
);

CREATE TABLE [StatisticsGroups] (
    [Name] nvarchar(256),
    [InternalSearch] ntext,
    [ExternalSearch] ntext,
    [IsExpanded] bit
);

-- Saved timesheet views. One part reads the columns, the other the JSON in [Json]; it reads rows
-- whose [Label] starts with '_document_' as tag source documents ([Json], [Data] as UTF-8).
CREATE TABLE [Timesheets] (
    [Timelines] ntext,
    [Start] datetime,
    [End] datetime,
    [BreaksTime] int,
    [Synced] bit,
    [JsonMetaData] ntext,
    [Label] nvarchar(256),
    [Json] ntext,
    [Data] image
);

-- Tag shortcuts: one part reads the columns, the other the JSON in [Json].
CREATE TABLE [TagShortcuts] (
    [ShortcutKey] nvarchar(256),
    [Name] nvarchar(256),
    [Tag] nvarchar(4000),
    [SortingOrder] int,
    [IdGroup] int,
    [Note] ntext,
    [NoteImportant] bit,
    [Json] ntext
);

CREATE TABLE [TagSourceInstanceDocuments] (
    [Id] int NOT NULL PRIMARY KEY,
    [ContentJson] ntext,
    [InstanceDocumentVersion] int
);

CREATE TABLE [TagSourceInstanceCacheDocuments] (
    [Id] int NOT NULL PRIMARY KEY,
    [ContentJson] ntext
);

CREATE TABLE [Servers] (
    [Id] int NOT NULL PRIMARY KEY,
    [ServerUrl] nvarchar(4000),
    [Username] nvarchar(256),
    [Token] ntext,
    [LoginMethod] int,
    [MtGoAccessToken] ntext,
    [MtGoAccessTokenExpiration] nvarchar(256),
    [MtGoRefreshToken] ntext
);

-- Read by column name and by position (SELECT *: the JSON first, the server id second).
CREATE TABLE [ServerDocuments] (
    [InstanceDocumentJson] ntext,
    [ServerId] int NOT NULL,
    [InstanceDocumentTypeId] int,
    [InstanceDocumentVersion] int,
    [InstanceDocumentGuid] nvarchar(256),
    [LastSubscribed] nvarchar(256)
);

-- Server settings (address, login, tag approval); IsHttps is an int, non-zero meaning true.
CREATE TABLE [Server] (
    [ID] int NOT NULL PRIMARY KEY,
    [rowversion] int,
    [RowStatus] tinyint,
    [Guid] nvarchar(256),
    [DateTimeModified] datetime,
    [NotificationGuid] nvarchar(256),
    [PublicHost] nvarchar(256),
    [PrivateHost] nvarchar(256),
    [LoginPath] nvarchar(256),
    [Port] int,
    [IsHttps] int,
    [ApproveTags] int
);

CREATE TABLE [TimelineShares] (
    [Id] int NOT NULL PRIMARY KEY,
    [Guid] nvarchar(256),
    [TimelineGuid] nvarchar(256),
    [FromDateTime] nvarchar(256),
    [ToDateTime] nvarchar(256),
    [Name] nvarchar(256),
    [User] nvarchar(256),
    [TimeCreated] nvarchar(256),
    [IsActive] bit,
    [UserInfoFileId] int,
    [TimelineId] int,
    [Level] int,
    [OwnerUserInfoFileId] int
);

-- Read by column name and by position (SELECT *: the JSON first, then the id and timeline id).
CREATE TABLE [FreshBooksDailyTimeEntryPerProject] (
    [Json] ntext,
    [Id] int,
    [TimelineId] int,
    [Date] nvarchar(256),
    [PostOnly] bit
);
