using System;
using System.Runtime.InteropServices;
using System.Text;
using Sony.SDScanUtility.MultilingualResource;
using System.Windows.Forms;

namespace Sony.SDScanUtility
{
    /// <summary>
    /// Picks the UI language once at startup and exposes the form and button widths that go with
    /// it. With no match, the defaults 550 and 100 stay. Static initializers run in text order, so
    /// the two width properties are set before LanguageInformations. The English row reads them,
    /// and moving them below the array would give English widths of 0.
    /// </summary>
    internal class MultilingualUtility
    {
        /// <summary>
        /// MainFormWidth
        /// </summary>
        public static int MainFormWidth { get; private set; } = 550;

        /// <summary>
        /// StartButtonWidth
        /// </summary>
        public static int StartButtonWidth { get; private set; } = 100;

        /// <summary>
        /// Display name, Tag1, ID1, Tag2, ID2, Main form width, Start button width
        /// </summary>
        private static LanguageInformation[] LanguageInformations = new LanguageInformation[]
        {
            //                                                                              ︙MainForm     ︙StartButton
            new LanguageInformation("English", "En", 9, "en-US", 1033, MainFormWidth, StartButtonWidth),

            //                                                                              ︙MainForm     ︙StartButton
            new LanguageInformation("Japanese",                 "ja",           17, "ja-JP", 1041,460, 70),
            new LanguageInformation("German",                   "de",            7, "de-DE", 1031,580, 70),
            new LanguageInformation("French",                   "fr",           12, "fr-FR", 1036,580, 70),
            new LanguageInformation("Italian",                  "it",           16, "it-IT", 1040,580, 80),
            new LanguageInformation("Spanish",                  "es",           10, "es-ES", 1034,570, 70),
            new LanguageInformation("Chinese (Traditional)",    "zh-Hant",   31748, "zh-TW", 1028,460, 70),
            new LanguageInformation("Chinese (Simplified)",     "zh-Hans",       4, "zh-CN", 2052,460, 70),
            new LanguageInformation("Korean",                   "ko",           18, "ko-KR", 1042,460, 70),
            new LanguageInformation("Russian",                  "ru",           25, "ru-RU", 1049,460, 100),
            new LanguageInformation("Portuguese",               "pt",           22, "pt-BR", 1046,580, 80),
            new LanguageInformation("Swedish",                  "sv",           29, "sv-SE", 1053,460, 70),
            new LanguageInformation("Dutch",                    "nl",           19, "nl-NL", 1043,580, 70)
        };

        /// <summary>
        /// Select language
        /// </summary>
        public static void SelectLanguage()
        {
            // The user list is tried first, then the system list. Within a list, the first
            // language in list order that equals some Tag2 wins. Matching is exact and
            // case-sensitive, so "en-GB" selects nothing even though an English row exists.
            try {
                string tag = string.Empty;
                if (tag == string.Empty) {

                    // Get languages that a user of the computer recognizes and then sets the variable tag with the first match found.
                    // UI culture of thread or first language tag in the Windows Preferred UI languages, in this order.
                    string[] languages = GetUserPreferredUILanguages();
                    if (languages != null) {
                        TraceLib.Trace(string.Format(TraceStringApplication.MultilingualUtility_UserPreferredUILanguages_Infomation, languages.Length));
                        foreach (string language in languages) {
                            TraceLib.Trace(string.Format(TraceStringApplication.MultilingualUtility_UserPreferredUILanguages_Language, language));
                            foreach (LanguageInformation info in LanguageInformations) {
                                if (language == info.Tag2) {
                                    // The widths come from the same row as the tag, so the layout
                                    // always belongs to the selected language.
                                    MainFormWidth = info.MainFormWidth;
                                    StartButtonWidth = info.StartButtonWidth;
                                    tag = info.Tag1;
                                    break;
                                }
                            }
                            if (tag != string.Empty) {
                                break;
                            }
                        }
                    }
                }

                // Reached only when no user language matched, including when the user list could
                // not be read (null).
                if (tag == string.Empty) {

                    // Get languages that an administrator of the computer recognizes and then sets the variable tag with the first match found.
                    // UI culture of thread or first language tag in the Windows Preferred UI languages, in this order.
                    string[] languages = GetSystemPreferredUILanguages();
                    if (languages != null) {
                        TraceLib.Trace(string.Format(TraceStringApplication.MultilingualUtility_SystemPreferredUILanguages_Infomation, languages.Length));
                        foreach (string language in languages) {
                            TraceLib.Trace(string.Format(TraceStringApplication.MultilingualUtility_SystemPreferredUILanguages_Language, language));
                            foreach (LanguageInformation info in LanguageInformations) {
                                if (language == info.Tag2) {
                                    MainFormWidth = info.MainFormWidth;
                                    StartButtonWidth = info.StartButtonWidth;
                                    tag = info.Tag1;
                                    break;
                                }
                            }
                            if (tag != string.Empty) {
                                break;
                            }
                        }
                    }
                }

                // If neither list matched, the thread cultures are left as they were and the
                // resources follow the existing UI culture.
                if (tag != string.Empty) {
                    TraceLib.Trace(TraceStringApplication.MultilingualUtility_SelectLanguage, tag);

                    // Set UI culture, culture of thread, and culture for formatting.
                    MultilingualResource.MultilingualResource.Culture = new System.Globalization.CultureInfo(tag);
                    // The cultures are built from Tag1, not from the matched Tag2: a match on
                    // "zh-TW" applies "zh-Hant". If a later assignment throws, the earlier ones
                    // stay in effect and the catch only logs.
                    System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo(tag);
                    System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo(tag);
                }
            }
            catch (Exception e1) {
                // Failures never reach Main; the program goes on in whatever culture is current.
                TraceLib.Error(TraceStringApplication.MultilingualUtility_SelectLanguage_Error);
                TraceLib.Error(e1);
            }
        }

        /// <summary>
        /// Gets the list of languages that a user of the computer recognizes.
        /// </summary>
        /// <returns>The list of language tags, or null on failure</returns>
        private static string[] GetUserPreferredUILanguages()
        {
            char[] buffer = null;
            uint languageCount;             // out, number of languages
            uint languageBufferSize = 0;    // in/out, 0:get number of languages / other:the size of the buffer to be used for receiving the list
            string[] array = null;
            

            // The first call, with a null buffer and a size of 0, only reports the size needed in
            // characters, terminating nulls included.
            if (Win32Import.GetUserPreferredUILanguages(Win32Import.MUI_LANGUAGE_NAME, out languageCount, null, ref languageBufferSize)) {

                // Success, first attempt.
                buffer = new char[languageBufferSize];     // Set capacity
                // The list holds names each ended by a null, with one more null at the end. For
                // example, "ja-JP\0en-US\0\0" has a size of 13 characters and splits into "ja-JP"
                // and "en-US". A buffer of nulls only becomes one empty entry, which matches no
                // row.
                if (Win32Import.GetUserPreferredUILanguages(Win32Import.MUI_LANGUAGE_NAME, out languageCount, buffer, ref languageBufferSize)) {

                    // Success: the languages, each ended by a null, and a null after the last.
                    array = new string(buffer).TrimEnd('\0').Split('\0');
                }
                else {

                    // Failed.
                    TraceLib.Error(string.Format(TraceStringApplication.MultilingualUtility_UserPreferredUILanguages_Error2, Marshal.GetLastWin32Error()));
                }
            }
            else {

                // Failed.
                TraceLib.Error(string.Format(TraceStringApplication.MultilingualUtility_UserPreferredUILanguages_Error1, Marshal.GetLastWin32Error()));
            }

            // Null when either call fails; the caller treats null as no languages.
            return array;
        }

        /// <summary>
        /// Gets the list of languages that an administrator of the computer recognizes.
        /// </summary>
        /// <returns>The list of language tags, or null on failure</returns>
        private static string[] GetSystemPreferredUILanguages()
        {
            char[] buffer = null;
            uint languageCount;             // out, number of languages
            uint languageBufferSize = 0;    // in/out, 0:get number of languages / other:the size of the buffer to be used for receiving the list
            string[] array = null;

            // Same two-call pattern and parsing as GetUserPreferredUILanguages.
            if (Win32Import.GetSystemPreferredUILanguages(Win32Import.MUI_LANGUAGE_NAME, out languageCount, null, ref languageBufferSize)) {

                // Success, first attempt.
                buffer = new char[languageBufferSize];     // Set capacity
                if (Win32Import.GetSystemPreferredUILanguages(Win32Import.MUI_LANGUAGE_NAME, out languageCount, buffer, ref languageBufferSize)) {

                    // Success: the languages, each ended by a null, and a null after the last.
                    array = new string(buffer).TrimEnd('\0').Split('\0');
                }
                else {

                    // Failed.
                    TraceLib.Error(string.Format(TraceStringApplication.MultilingualUtility_SystemPreferredUILanguagesError1, Marshal.GetLastWin32Error()));
                }
            }
            else {

                // Failed.
                TraceLib.Error(string.Format(TraceStringApplication.MultilingualUtility_SystemPreferredUILanguagesError2, Marshal.GetLastWin32Error()));
            }

            return array;
        }

        /// <summary>
        /// One row per supported language. Tag2 is the Windows language name compared during
        /// selection; Tag1 is the culture applied once that row wins.
        /// </summary>
        private class LanguageInformation
        {
            /// <summary>
            ///  Constructor
            /// </summary>
            /// <param name="name">Language name</param>
            /// <param name="tag1">Environment.CurrentCulture etc.</param>
            /// <param name="id1">Environment.CurrentCulture etc.</param>
            /// <param name="tag2">CultureInfo</param>
            /// <param name="id2">CultureInfo</param>
            /// <param name="mainFormWidth">MainFormWIdth</param>
            /// <param name="startButtonWidth">StartButtonWidth</param>
            public LanguageInformation(string name, string tag1, int id1, string tag2, int id2, int mainFormWidth, int startButtonWidth)
            {
                Name = name;
                Tag1 = tag1;
                ID1 = id1;
                Tag2 = tag2;
                ID2 = id2;
                MainFormWidth = mainFormWidth;
                StartButtonWidth = startButtonWidth;
            }

            public string Name;  //Language name

            public string Tag1; //Environment.CurrentCulture etc.

            public int ID1;     //Environment.CurrentCulture etc.

            public string Tag2; //CultureInfo

            public int ID2;     //CultureInfo

            public int MainFormWidth;  //MainFormWIdth

            public int StartButtonWidth;  //StartButtonWidth
        }
    }
}
