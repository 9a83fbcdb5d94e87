/*
 * Gathers the add-in's fixed values in one static class. These are a user-agent builder, Revit
 * window and extensible storage identifiers, command argument names, ribbon labels and messages,
 * log4net config paths beside the executing assembly, the SQLite file name, the single user id,
 * and the key names used to read configuration. Nested static classes hold const strings. The
 * top-level static string fields are computed once, in textual order, no later than their first
 * use.
 */
using System.Reflection;

namespace MiteRix.Core;

public static class Constants
{
    /// <summary>
    /// Interpolates the version into a fixed label. Without an argument the label ends in
    /// "Version:Local".
    /// </summary>
    public static string DefaultUserAgent(string version = "Local")
    {
        return $"ContosoStandardsBoard - Revit AddIn - Version:{version}";
    }

    #region Revit UI Values
    /// <summary>
    /// Identifiers for the dockable window and for the project and attachment storage schemas, with
    /// their vendor, names and description. Because these are const, their values are copied into
    /// every assembly that uses them at compile time, so changing one means rebuilding those
    /// assemblies too.
    /// </summary>
    public static class RevitValues
    {
        /// <summary>
        /// This id is written with braces, unlike the two storage ids below it, and each keeps its
        /// format as written.
        /// </summary>
        public const string DockableWindowGUIDValue = "{79620bca-d585-4d01-9478-0494ae151ccb}";
        public const string RevitProjectExtensibleStorageId = "3a95cf82-02e3-436a-8ff9-b92be07f5a64";
        public const string RevitAttachmentExtensibleStorageId = "07a749cb-f38b-46c0-bf42-97b330d77702";
        public const string VendorId = "MiteRix";
        public const string ProjectSchemaName = "MiteRixProjectSchema";
        public const string AttachmentSchemaName = "MiteRixAttachmentSchema";
        public const string Description = "Where SYTAREX Safe puts project info.";

        /// <summary>
        /// The schedule name and its title hold the same text.
        /// </summary>
        public const string CodeScheduleName = "Building Code Summary";
        public const string CodeScheduleTitle = "Building Code Summary";

        public const string Field = "serializedData";
        /// <summary>
        /// A Type can't be const, so this is a writable static field holding typeof(String), unlike
        /// the const values around it.
        /// </summary>
        public static Type TypeSerialiedData = typeof(String);
    }
    #endregion

    #region App Arguments
    /// <summary>
    /// Argument names used to pick an action; each value is spelled the same as its constant name.
    /// </summary>
    public static class AppArguments
    {
        public const string LOGOUT = "LOGOUT";
        public const string LOGIN = "LOGIN";
        public const string ABOUT = "ABOUT";
        public const string PROJECT_INFO = "PROJECT_INFO";
        public const string PROJECT_SELECTOR = "PROJECT_SELECTOR";
        public const string SEARCH_TREE = "SEARCH_TREE";
        public const string SYNC_SCHEDULE = "SYNC_SCHEDULE";
        public const string ATTACHMENT_BROWSER = "ATTACHMENT_BROWSER";
    }
    #endregion

    #region UI text
    /// <summary>
    /// Button labels use "\n" to break over two lines, and some add leading spaces, so editing them
    /// changes how the ribbon lays out the text.
    /// </summary>
    public static class UITextValues
    {
        public const string RibbonTabName = "Contoso Standards Board";
        public const string RibbonPanelName = "Contoso Standards Board";

        public const string AuthButtonLogInLabel = "Login";
        public const string AuthButtonLogInToolTip = "Log into your Digital Codes account.";

        public const string AuthButtonLogOutLabel = "Logout";
        public const string AuthButtonLogOutToolTip = "Log out of your Digital Codes account.";

        public const string AboutButtonLabel = "About";
        public const string AboutButtonToolTip = "Information about this add-in, including support and versioning.";

        /// <summary>
        /// Separate from AboutButtonToolTip, so the About button can carry different tooltip text
        /// when a newer version is reported.
        /// </summary>
        public const string AboutButtonToolTipNewVersion = "New Version Available.";

        public const string AiNavigatorLabel = "AI Nav";
        public const string AiNavigatorToolTip = "Get helpful answers to your basic compliance requirement questions anytime with this AI-powered tool.";

        public const string ConsultLabel = "Quick \nConsult";
        public const string ConsultToolTip = "For-fee service to consult with a Building Codes Expert.";

        public const string SupportLabel = "Help";
        public const string SupportToolTip = "Help and Support Documentaton";

        public const string AttachmentBrowserButtonLabel = " Code Element\n Browser";

        /// <summary>
        /// This tooltip breaks its line with "\r\n", while the labels use "\n" alone.
        /// </summary>
        public const string AttachmentBrowserButtonToolTip = "Select and insert code excerpts directly into your drawing\r\nto support compliance annotations.";

        public const string CommunityButtonLabel = "Forum";
        public const string CommunityButtonTooltip = "Access the building codes community.";

        public const string CodesLibraryButtonLabel = " Codes \nLibrary";
        public const string CodesLibraryButtonToolTip = "Access the building codes, standards and more exclusive content along with search, bookmarking, and note taking.";

        public const string ProjectInfoButtonLabel = " My \n Projects";
        public const string ProjectInfoButtonToolTip = "View and manage your projects in Digital Codes Premium.";

        public const string ProjectSelectorButtonLabel = " Project \n Selector";
        public const string ProjectSelectorButtonToolTip = "Select a Project to Associate with this File.";

        public const string SyncScheduleButtonLabel = "Code \n Schedule";
        public const string SyncScheduleButtonTooltip = "Create a schedule with a summary of the building code(s) associated with this project.";
        /// <summary>
        /// An AutoCAD-specific tooltip for the same schedule button, next to the Revit one above.
        /// </summary>
        public const string SyncScheduleButtonAutocadTooltip = "Insert a CODE REVIEW summary (project info and applicable codes) from the active project at a point you pick.";

        public const string PlanReviewButtonLabel = "Plan \n Review";
        public const string PlanReviewButtonTooltip = "Verify Your Building Plans are Compliant.";

        /// <summary>
        /// User-facing messages for project save and delete; the delete text asks a yes/no
        /// question, so whatever shows it must offer both choices.
        /// </summary>
        public const string ProjectSavedNotification = "An updated Building Code Summary table is now available in the Schedules/Quantities section of the Revit Project Browser.";

        public const string ProjectDeletedNotification = "Project information has been erased from this Revit file.";

        public const string ProjectDeleteVerification = "You are about to permanently delete this project data from your Revit file. There is no undo.\nDo you want to continue?";
    }
    #endregion

    #region LOG4NET Settings
    /// <summary>
    /// Folder of the assembly that holds this code. The null-forgiving ! only silences the
    /// compiler, because GetDirectoryName can return null.
    /// </summary>
    public static string PLUGIN_DIR = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location)!;
    /// <summary>
    /// These paths use PLUGIN_DIR, and static initializers run in textual order. If PLUGIN_DIR
    /// moved below them, it would still be null here and Path.Combine would throw.
    /// </summary>
    public static string LOG4NET_ACAD_CONFIG_PATH = Path.Combine(PLUGIN_DIR, "log4net.acad.config");
    public static string LOG4NET_REVIT_CONFIG_PATH = Path.Combine(PLUGIN_DIR, "log4net.revit.config");
    public static string LOG4NET_APP_CONFIG_PATH = Path.Combine(PLUGIN_DIR, "log4net.app.config");

    #endregion

    #region File Names
    /// <summary>
    /// Only the file name; SQLiteBaseRepository opens the full path from the dBLocation
    /// configuration key instead.
    /// </summary>
    public static string SQLITE_DB_FILENAME = "sytarex.db";
    #endregion

    /** Used for single tenent users for now */
    public static string DEFAULT_ACTIVE_USER = "default_user";

    #region ConfigValue Keys

    /// <summary>
    /// Keys for IConfiguration lookups. Lookups use the string values, not the constant names, and
    /// IConfiguration compares keys without regard to case. Some names differ from their values,
    /// such as AINavigator for "aiNavigatorURL".
    /// </summary>
    public static class ConfigValueNames
    {
        public const string DownloadURL = "downloadURL";
        public const string SignInURL = "signInURL";
        public const string SubscribeURL = "subscribeURL";
        public const string TrialURL = "trialURL";
        public const string BaseURL = "baseURL";
        public const string CodesLibaryURL = "codesLibraryUrl";
        public const string DigitalCodesApiURL = "digitalCodesApiURL";
        public const string PrivacyURL = "privacyURL";
        public const string CommunityURL = "communityURL";
        public const string ConsulationURL = "consultationURL";
        public const string ContactURL = "contactURL";
        public const string SupportURL = "supportURL";
        public const string FaqURL = "faqURL";
        public const string AINavigator = "aiNavigatorURL";
        public const string Version = "version";
        public const string SentryKey = "sentryKey";
        public const string SentryTracesSampleRate = "sentryTracesSampleRate";
        public const string ManifestURL = "manifestURL";
        /// <summary>
        /// UpdateService reads "timeStamp" and SQLiteBaseRepository reads "dBLocation" as literals.
        /// Changing TimeStamp or DBLocation here would not change those reads.
        /// </summary>
        public const string TimeStamp = "timeStamp";
        public const string AssemblyLocation = "assemblyLocation";
        public const string DBLocation = "dBLocation";
        public const string CodeFileLocation = "codeFileLocation";
        public const string Environment = "environment";
        public const string Argument = "argument";


        public const string ClientId = "clientId";
        public const string AuthURL = "authURL";
        public const string ToolsAuthApiURL = "toolsAuthApiURL";
        public const string RedirectURI = "redirectURI";
        public const string ToolsContentApiURL = "toolsContentApiURL";
        public const string ToolsProjectsApiURL = "toolsProjectsApiURL";
        public const string ToolsDashboardURL = "toolsDashboardURL";

        public const string ToolsEngagementURL = "toolsEngagementApiURL";

        public const string PlanReviewURL = "planReviewURL";

    }

    #endregion

    /// <summary>
    /// Static strings rather than const, so they can be reassigned at run time.
    /// </summary>
    public static string SYTAREX_COOKIE_DOMAIN = "https://codes.example";
    public static string SYTAREX_COOKIE_NAME = "SytarexCookie_x";
    public static string PDF_PREFIX = "Clips";





}
