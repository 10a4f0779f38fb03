// Stand-in for the client's shared library: keys, enums and small types that the program takes
// from it.
namespace Finkit.ManicTime.Common
{
    /// <summary>
    /// The computer usage keys, each with its display name.
    /// </summary>
    public static class ManicTimeUsageTypes
    {
        public const string Active = "ManicTime/Active";
        public const string Away = "ManicTime/Away";
        public const string SessionLocked = "ManicTime/SessionLocked";
        public const string PowerOff = "ManicTime/PowerOff";

        public const string ActiveName = "Active";
        public const string AwayName = "Away";
        public const string SessionLockedName = "Session locked";
        public const string PowerOffName = "Power off";
    }

    /// <summary>
    /// The display names of the document folders.
    /// </summary>
    public static class ManicTimeDocumentFolders
    {
        public const string WebSites = "Web sites";
        public const string Files = "Files";
    }
}

namespace Finkit.ManicTime.Shared.DocumentTracking
{
    public static class DocumentTypes
    {
        public const string WebSite = "WebSite";
        public const string File = "File";
    }
}

namespace Finkit.ManicTime.Shared.DynamicSettingsModels
{
    /// <summary>
    /// The settings keys of the default display start date: the user's own and the one kept per
    /// server.
    /// </summary>
    public static class DefaultDisplayFromDateSetting
    {
        public const string Key = "DefaultDisplayFromDate";
        public const string ServerItemKey = "DefaultDisplayFromDate.Server";
    }

    /// <summary>
    /// The settings key of the server that the automatic tag rules are taken from.
    /// </summary>
    public static class AutoTagRule
    {
        public const string ServerItemKey = "AutoTagRule.Server";
    }
}

namespace Finkit.ManicTime.Shared.TimeSheet
{
    /// <summary>
    /// Stored by number; the program names no value.
    /// </summary>
    public enum RoundingOption
    {
    }

    /// <summary>
    /// Stored by number; the program names no value.
    /// </summary>
    public enum TotalType
    {
    }
}

namespace Finkit.ManicTime.Shared.DeviceInformation
{
    /// <summary>
    /// The program takes the reader but calls none of its members.
    /// </summary>
    public interface IDeviceInfoReader
    {
    }

    public class DeviceInfoReader : IDeviceInfoReader
    {
    }
}

namespace Shared.Serilog
{
    public enum LogSource
    {
        Source
    }
}
