using System.Threading.Tasks;

namespace CalnoNia.EvritraOOBE
{
    /// <summary>
    /// Every member is a const, so its value is copied into each calling assembly when it is
    /// compiled; changing one here needs those assemblies rebuilt too, or they keep sending the old
    /// value.
    /// </summary>
    static class MetricsConstants
    {
        /// <summary>
        /// The last path segment before the trailing number matches EvritraReportSuite, so change
        /// the two together or reports are posted under one suite and labelled with another.
        /// </summary>
        public const string DefaultPostDataUrl = "https://s.metrics.example/b/ss/lenovoinnovappsprod/6";
        public const string DefaultPostDataUrlDEV = "https://s.metrics.example/b/ss/" + EvritraReportSuiteDEV + "/6";
        public const string EvritraReportSuite = "lenovoinnovappsprod";
        public const string EvritraReportSuiteDEV = "lenovoinnovappsdev";
        /// <summary>
        /// Second reporting channel, paired with EvritraReportSuite2 the same way the first URL is
        /// paired with EvritraReportSuite.
        /// </summary>
        public const string DefaultPostDataUrl2 = "https://s.metrics.example/b/ss/lenovoappsdppluginsprod/6";
        public const string EvritraReportSuite2 = "lenovoappsdppluginsprod";

        /// <summary>
        /// Preload tracking has its own endpoint and suite, and its path segment matches
        /// EvritraReportPreload.
        /// </summary>
        public const string DefaultPostPreloadUrl2 = "https://s.metrics.example/b/ss/lenovoappspreloadtrackingprod/6";
        public const string EvritraReportPreload = "lenovoappspreloadtrackingprod";

        /// <summary>
        /// The two page names let the same suite tell the metrics flow apart from the setup flow.
        /// </summary>
        public const string PageName = "AdvMetrics";
        public const string PageName2 = "OOBE";

        //AppAction - Complete
        public const string APPACTIONCOMPLETE = "MetricsComplete";

        //AppAction - Uninstalled
        public const string APPACTIONUNINSTALL = "Uninstalled";

        //AppAction - Uninstalled - Error
        public const string APPACTIONERROR = "Uninstalled - Error";

        //SelfUpdate Results
        public const string SELFUPDATESUCCESS = "Success";

        //SelfUpdate Results
        public const string SELFUPDATEBADCHECKSUM = "Failed-Bad checksum";

        //SelfUpdate Results
        public const string SELFUPDATEBADSIGNATURE = "Failed-Bad signature";

        //SelfUpdate Results
        public const string SELFUPDATEBADCOPY = "Failed-Copy upgrade";

        //SelfUpdate Results
        public const string SELFUPDATEBADREGUPGRADE = "Failed-Registry Key Upgrade";

        //SelfUpdate Results
        public const string SELFUPDATEBADTASKDELETE = "Failed-Task Delete";

        //SelfUpdate Results
        public const string SELFUPDATEBADTASKCREATE = "Failed-Task Create";

        //OOBECompleteLoginType
        public const string OOBECOMPLETELOGINLOCAL = "local";

        //OOBECompleteLoginType
        public const string OOBECOMPLETELOGINLIVE = "liveid";

        //OOBEComplete Checkbox Enabled
        public const string OOBECOMPLETECHECKBOXENABLE = "enabled";

        //OOBEComplete Checkbox Auto Enabled
        public const string OOBECOMPLETECHECKBOXAUTOENABLE = "auto-enabled";

        //OOBEComplete Checkbox Disabled
        public const string OOBECOMPLETECHECKBOXDISABLE = "disabled";

        //OOBEComplete Checkbox Not Offered
        public const string OOBECOMPLETECHECKBOXNOTFOUND = "not offered";

        //OOBEComplete Checkbox Unknown
        public const string OOBECOMPLETECHECKBOXUNKNOWN = "unknown";

        //OOBEComplete Success
        public const string OOBECOMPLETESUCCESS = "success";

        //OOBEComplete Starter
        public const string OOBECOMPLETESTARTER = "starter";

        //OOBEComplete Failed
        public const string OOBECOMPLETEFAIL = "failure";

        //OOBEComplete Failed - Timeout
        public const string OOBECOMPLETEFAILTIMEOUT = "timeout";

        //OOBEComplete Failed - GUID Exists
        public const string OOBECOMPLETEFAILEXISTS = "already exists";

        // OOBEComplete Failed - USS Error
        public const string OOBECOMPLETEFAILUSSER = "USS Error";

        //OOBEComplete Failed - Server Not Found
        public const string OOBECOMPLETEFAILNOTFOUND = "server not found";

        //OOBEComplete Failed - Region is gov
        public const string OOBECOMPLETEFAILGOVERNMENT = "gov";

        //OOBECOMPLETECHECKBOX Unknown
        public const string OOBECOMPLETENONE = "NA-unknown";

        //OOBECOMPLETECHECKBOX Checkbox Disabled
        public const string OOBECOMPLETENONEDISABLED = "NA-disabled";

        //OOBECOMPLETECHECKBOX Checkbox Not Offered
        public const string OOBECOMPLETENONENOTFOUND = "NA-not offered";

        //OOBECOMPLETECHECKBOX Loading Unknown
        public const string OOBECOMPLETEUNKNOWN = "NA-unknown";

        //OOBEComplete Checker Unique/Valid - LID & LMO
        public const string OOBECOMPLETEEMPTY = "empty";

        //OOBEComplete Checker Unique/Valid - LID & LMO
        public const string OOBECOMPLETEFORMATVALID = "valid";

        //OOBEComplete Checker Unique/Valid - LID & LMO
        public const string OOBECOMPLETEFORMATINVALID = "invalid";

        //OOBEComplete Checker Unique/Valid - LID & LMO
        public const string OOBECOMPLETEFORMATINVALIDEMAIL = "invalidemail";

        //OOBECheckerUnique LID & LMO
        public const string OOBECOMPLETERESULTTRUE = "true";

        //OOBECheckerUnique LID & LMO
        public const string OOBECOMPLETERESULTFALSE = "false";

        //OOBECheckerUnique LID & LMO
        public const string OOBECOMPLETERESULTQUEUE = "queue";


        //OOBEVersionType
        public const string OOBEVERSIONDOWNLEVEL = "downlevel";

        //OOBEVersionType
        public const string OOBEVERSIONNEVERINSTALLED = "neverinstalled";

        //OOBEIsFirstInstall
        public const string OOBEISFIRSTINSTALL = "firstinstall";

        //OOBEIsFirstInstall
        public const string OOBEISUPGRADE = "upgrade";

        //IsPreload
        public const string OOBEPRELOADTYPESHRINKWRAP = "shrinkwrap";

        //IsPreload
        public const string OOBEPRELOADTYPEUPGRADE = "upgrade";

        //IsPreload
        public const string OOBEPRELOADTYPEPRELOAD = "preload";

        //OOBELIDSEND
        public const string OOBELIDSENDYES = "yes";

        //OOBELIDSEND
        public const string OOBELIDSENDNO = "no";

        //OOBELIDSEND
        public const string OOBELIDSENDRESEND = "resend";

        //OOBELIDSEND
        public const string OOBELIDSENDSTARTER = "starter";
    }

}
