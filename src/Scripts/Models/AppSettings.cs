/*
 * Holds application-wide configuration as static members, so all readers share one mutable copy
 * with no locking. Values start at the defaults below and change only by direct assignment at run
 * time.
 */
using System.Security.Cryptography.X509Certificates;
using UnityEngine;

namespace BraviLor.Scripts.Models
{
    public class AppSettings
    {
        public static double GlobalScale = 1;
        public static double MenuScale = 0.7;
        public static double MaxWidth = 1200;
        public static double MaxHeight = 1200;
        public static bool CanRotate = false;
        public static bool CanScale = true;

        /// <summary>
        /// PublicKey has no initializer, so it reads as null until something assigns it.
        /// </summary>
        public static string PublicKey { get; set; }

        /// <summary>
        /// Without assignment, the address is null and the port is 0.
        /// </summary>
        public static string LightingModuleIp;
        public static int LightingModulePort;

        public static string ApiUrl = "https://api-test.example/";

        public static bool IsTabletModeEnabled;
        public static bool IsCustomerMode = false;
        public static bool IsLightingModuleEnabled = false;

        /// <summary>
        /// Both price bounds default to 0, while the bedroom range defaults to 1 through 5.
        /// </summary>
        public static int MinPrice = 0;
        public static int MaxPrice = 0;
        public static int MinBedroom = 1;
        public static int MaxBedroom = 5;
        
        public static double DurationForEnteringIdleState = 10;
        
        public static bool IsLoadingFromCache = false;

        public static bool IsDevelopmentLocked = false;
        
        public static bool IsFileCachingEnabled = true;
        public static bool IgnoreLockState = false;
        public static bool IsUnityDebugConsoleVisible = false;
        public static bool IsLocationCallEnabled = true;

        public static int DevelopmentId = 46;
        public static string DevelopmentRegistrationKey = "REGISTRATION_KEY_PLACEHOLDER";
    }
}
