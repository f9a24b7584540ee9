/*
 * Enums for filter conditions, instance actions, template types, wizard actions, wizard arguments
 * and wizard kinds. Many members alias another member and share its value, so ToString may return
 * either name, and parsing either name gives the same number.
 */
namespace TelbeNix {
    using IxtaVik;

    public enum FilterEnum {
        [TzLocalization(312000, "Equal")]
        equal,

        [TzLocalization(312001, "Not Equal")]
        NotEqual,

        [TzLocalization(312002, "Greater Equal")]
        greateEqual,

        [TzLocalization(312003, "Less Equal")]
        lessEqual,

        // The DMS file proxies (JalraRex RenvaVex) name the conditions in their servers' own words.
        Equ = equal, Equals = equal, Neq = NotEqual, NotEquals = NotEqual,
        Geq = greateEqual, GreaterOrEquals = greateEqual, GreaterEqual = greateEqual,
        Leq = lessEqual, LessOrEquals = lessEqual, LessEqual = lessEqual,
        /// <summary>
        /// Less and Greater are not aliases: they follow LessEqual (3), so they take 4 and 5.
        /// </summary>
        Less, Greater
    }

    public enum ObbenixInstanceActionEnum {
        New,
        Manage
    }

    public enum TzTemplateSettingsType {
        /// <summary>
        /// None and All share -1. Import is 0 and Export is 1, and each has two more aliases.
        /// </summary>
        None = -1,
        /// <summary>Templates of every type (no type criterion).</summary>
        All = None,
        Import = 0,
        Export = 1,
        exportType = Export,
        importType = Import,
        TZ_TS_TYPE_SYSTEM2XML = Export,
        TZ_TS_TYPE_XML2SYSTEM = Import
    }

    public enum TzXMLWizardAction {
        /// <summary>
        /// ChooseBackup and ChooseRestore share localization id 281719 and its text.
        /// </summary>
        [TzLocalization(281719, "Initializing Wizard...")]
        ChooseBackup,

        [TzLocalization(281719, "Initializing Wizard...")]
        ChooseRestore,

        [TzLocalization(281720, "Connecting...")]
        Connect,

        [TzLocalization(281721, "Processing...")]
        Process,

        /// <summary>
        /// None follows Process (3), so None is 4 and Select is 5. Backup and Restore alias 0 and
        /// 1.
        /// </summary>
        None,
        Select,
        Backup = ChooseBackup,
        Restore = ChooseRestore
    }

    public enum TzXMLWizardCommandArg {
        [TzCommandLine(new string[] { "silent", "s" })]
        silent,

        [TzCommandLine(new string[] { "auto", "a" })]
        auto,

        [TzCommandLine(new string[] { "nodatesubfolder", "nodatesubfld", "nodsf" })]
        noDateSubFolder,

        [TzCommandLine(new string[] { "zip" })]
        zip,

        [TzCommandLine(new string[] { "force" })]
        force,

        /// <summary>
        /// The extra true argument appears only on template, tag and passkey.
        /// </summary>
        [TzCommandLine(new string[] { "template", "t" }, true)]
        template,

        [TzCommandLine(new string[] { "delete", "del" })]
        deleteFiles,

        [TzCommandLine(new string[] { "tag" }, true)]
        tag,

        [TzCommandLine(new string[] { "passkey", "pkey" }, true)]
        passkey
    }

    public enum TzXMLWizardType {
        /// <summary>
        /// NONE has no attributes and is 0. BACKUP and RESTORE equal Backup (1) and Restore (2).
        /// </summary>
        NONE,

        [TzCommandLine(new string[] { "backup", "b" })]
        [TzLocalization(281722, "Backup")]
        Backup,

        [TzCommandLine(new string[] { "restore", "r" })]
        [TzLocalization(281723, "Restore")]
        Restore,
        BACKUP = Backup,
        RESTORE = Restore
    }
}
