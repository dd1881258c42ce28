/*
 * Holds default device passwords and converts dash-separated hex passwords into their decimal
 * form. Template names are upper-cased before matching, so the four listed templates match in any
 * case, and they are the only ones with known level passwords. Passwords are compared in either
 * plain or hex form.
 */
using System;

namespace Melnoro.IKPBasis.KP
{
    public static class KP_Passwords
    {
        #region Дефолтные пароли
        
        public const string  HexDashDelimeter = "-";
        public const char    HexDashCharDelimeter = '-';
        public const string  DefaultFirstLevelPassword = "111111";
        public const string  DefaultFirstLevelHexPassword = "01-01-01-01-01-01";
        public const string  DefaultSecondLevelPassword = "222222";
        public const string  DefaultSecondLevelHexPassword = "02-02-02-02-02-02";
        #endregion

        // получить пароль по умолчанию для устройста
        public static string GetDefaultPassword(string templateName)
        {
            // Upper-casing makes the match case-insensitive; a null template name throws here.
            switch (templateName.ToUpper())
            {
                case "МЕРКУРИЙ_230":
                case "АИИС_МЕРКУРИЙ_230_ART":
                case "АИИС_МЕРКУРИЙ_230_AR":
                case "АИИС_МЕРКУРИЙ_233_ART":
                    return DefaultFirstLevelHexPassword;
                // Every other template gets this fallback password.
                default: return "00000000";
            }
        }

        /// <summary>
        /// Any dash anywhere marks the password as hex.
        /// </summary>
        public static bool IsHexPassword(this string pwd) { return pwd.Contains(HexDashDelimeter); }

        public static string FromHexToDecimalPassword(string pwdHex)
        {
            var pwd = string.Empty;
            
            // A password without a dash is returned unchanged.
            if (!IsHexPassword(pwdHex)) return pwdHex;
            var pwdSplit = pwdHex.Split(HexDashCharDelimeter);
            var number = 0;
            foreach (var item in pwdSplit)
            {
                number = 0;
                // Each part is read as hex and appended in decimal, and an unparsable part becomes
                // 0; "01-01-01-01-01-01" gives "111111", and "0A-FF" gives "10255".
                try { number = int.Parse(item, System.Globalization.NumberStyles.HexNumber); } catch { number = 0; }
                pwd += number.ToString();
            }
            return pwd;
        }

        /// <summary>
        /// True only when both levels still hold default values.
        /// </summary>
        public static bool IsDefaultPasswords(string templateName, string pwdFirstLevel, string pwdSecondLevel)
        {
            return IsDefaultPassword(templateName, pwdFirstLevel, DevicePasswordLevel.First) &&
                   IsDefaultPassword(templateName, pwdSecondLevel, DevicePasswordLevel.Second);
        }

        public static bool IsDefaultPassword(string templateName, string pwd, DevicePasswordLevel level)
        {
            // A blank password is treated as default for every template.
            if (string.IsNullOrWhiteSpace(pwd)) return true;
            
            switch (templateName.ToUpper())
            {
                case "МЕРКУРИЙ_230":
                case "АИИС_МЕРКУРИЙ_230_ART":
                case "АИИС_МЕРКУРИЙ_230_AR":
                case "АИИС_МЕРКУРИЙ_233_ART":
                    switch (level)
                    {
                        // Either the plain or the hex default is accepted for each level.
                        case DevicePasswordLevel.First:  return pwd == DefaultFirstLevelPassword  || pwd == DefaultFirstLevelHexPassword;
                        case DevicePasswordLevel.Second: return pwd == DefaultSecondLevelPassword || pwd == DefaultSecondLevelHexPassword;
                    }

                    break;
                                            
            }
            // Other templates only count as default when the password is blank.
            return false;
        }
    }
}
