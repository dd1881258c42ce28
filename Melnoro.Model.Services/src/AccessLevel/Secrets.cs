using System;
using System.Configuration;

namespace Melnoro.Model.Services.AccessLevel
{
    /// <summary>
    /// Ключи и векторы инициализации хранилищ программы. Значения не хранятся в коде:
    /// они берутся из настроек приложения (appSettings, в Base64) или задаются перед использованием.
    /// </summary>
    public static class Secrets
    {
        private static byte[] accessLevelStorageIV;
        private static string resetPasswordKey;
        private static byte[] resetPasswordIV;

        public static byte[] AccessLevelStorageIV
        {
            get { return accessLevelStorageIV ?? FromSettings("AccessLevelStorageIV"); }
            set { accessLevelStorageIV = value; }
        }

        public static string ResetPasswordKey
        {
            get { return resetPasswordKey ?? ConfigurationManager.AppSettings["ResetPasswordKey"]; }
            set { resetPasswordKey = value; }
        }

        public static byte[] ResetPasswordIV
        {
            get { return resetPasswordIV ?? FromSettings("ResetPasswordIV"); }
            set { resetPasswordIV = value; }
        }

        private static byte[] FromSettings(string name)
        {
            var value = ConfigurationManager.AppSettings[name];
            return string.IsNullOrEmpty(value) ? null : Convert.FromBase64String(value);
        }
    }
}
