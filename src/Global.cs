/*
 * Keeps process-wide settings and session values in private static fields, each exposed through a
 * static property whose getter and setter read and write the field directly with no checks. Any
 * code in the assembly can read or overwrite a value at any time, and the last assignment wins
 * until the process ends.
 */
using System;
using System.Collections.Generic;

namespace epass
{
    /// <summary>
    /// Has no access modifier, so it is internal, and it is not static, so it can be instantiated
    /// even though every member is static.
    /// </summary>
    class Global
    {
        /// <summary>
        /// String fields start as empty strings rather than null, but the setters accept null, so a
        /// caller can still store null in them.
        /// </summary>
        private static String v_ipPrefix = "";
        private static String v_ipPrefixSDT05 = "http://checker.example:8080/ePassMobileChecker/index.jsp?passcode=PASSCODE_PLACEHOLDER";
        private static String v_loginDomainInFile = "Fabrikam";
        private static String v_loginUserInFile = "Fabrikam";
        private static String v_loginPasswordInFile = "";
        private static String v_ePassLogin = "";
        private static String v_ePassPassword = "";
        private static String v_domain = "";
        private static String v_tool = "";
        private static String v_page = "";
        /// <summary>
        /// Holds the version as text, so callers compare or display it as a string and can
        /// overwrite it.
        /// </summary>
        private static String v_version = "1.00";
        private static String v_image = "";
        private static String v_userTemporaryEnroll = "";
        /// <summary>
        /// Created once when the class is first used, so reads return a list even before any setter
        /// call.
        /// </summary>
        private static List<String> v_userTemporaryEnrollList = new List<string>();
        private static String v_auxClientApple = "demo";
        /// <summary>
        /// Stays false until some caller sets it.
        /// </summary>
        private static bool v_buttonLogin = false;

        public static string ipPrefix { get { return v_ipPrefix; } set { v_ipPrefix = value; } }
        public static string ipPrefixSDT05 { get { return v_ipPrefixSDT05; } set { v_ipPrefixSDT05 = value; } }
        public static string loginDomainInFile { get { return v_loginDomainInFile; } set { v_loginDomainInFile = value; } }
        public static string loginUserInFile { get { return v_loginUserInFile; } set { v_loginUserInFile = value; } }
        public static string loginPasswordInFile { get { return v_loginPasswordInFile; } set { v_loginPasswordInFile = value; } }
        public static string ePassLogin { get { return v_ePassLogin; } set { v_ePassLogin = value; } }
        public static string ePassPassword { get { return v_ePassPassword; } set { v_ePassPassword = value; } }
        public static string domain { get { return v_domain; } set { v_domain = value; } }
        public static string tool { get { return v_tool; } set { v_tool = value; } }
        public static string page { get { return v_page; } set { v_page = value; } }
        public static string version { get { return v_version; } set { v_version = value; } }
        public static string image { get { return v_image; } set { v_image = value; } }

        public static String userTemporaryEnroll { get { return v_userTemporaryEnroll; } set { v_userTemporaryEnroll = value; } }

        /// <summary>
        /// The getter hands out the shared list itself, so Add or Remove calls change the global
        /// state. The setter swaps in a new reference, and callers still holding the old list will
        /// not see later changes.
        /// </summary>
        public static List<String> userTemporaryEnrollList { get { return v_userTemporaryEnrollList; } set { v_userTemporaryEnrollList = value; } }

        public static string auxClientApple { get { return v_auxClientApple; } set { v_auxClientApple = value; } }

        public static bool buttonLogin { get { return v_buttonLogin; } set { v_buttonLogin = value; } }

    }
}
