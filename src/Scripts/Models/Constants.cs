/*
 * Holds the shared storage folder paths, a status name and the relative API route strings. The
 * services combine these routes with AppSettings.ApiUrl to build request URLs.
 */
using UnityEngine;

namespace BraviLor.Scripts.Models
{
    public class Constants
    {
        /// <summary>
        /// Both folders resolve to the same Unity persistent data path. They are static fields
        /// rather than constants, so any code can reassign them at run time.
        /// </summary>
        public static string LocalFolder = Application.persistentDataPath;
        public static string LocalCacheFolder = Application.persistentDataPath;
        public static string HiddenStatusName = "Hidden";
        
        /// <summary>
        /// Routes are relative and have no leading slash. Callers paste them straight after
        /// AppSettings.ApiUrl, so that base URL has to end with its own separator.
        /// </summary>
        public struct Routes
        {
            public const string Assets = "AssetsApi";
            /// <summary>
            /// These are built from Assets at compile time, giving "AssetsApi/get-sizes" and
            /// "AssetsApi/authenticate". Renaming Assets moves both derived routes with it.
            /// </summary>
            public const string GetAssetSizes = Assets + "/get-sizes";
            public const string Authenticate = Assets + "/authenticate";

            /// <summary>
            /// Services add path segments after v1 routes. For example, GetThemeService requests
            /// {ApiUrl}api/v1/GetStyle/{developmentId}/{IgnoreLockState}.
            /// </summary>
            public const string GetStyle = "api/v1/GetStyle";
            public const string GetDevelopmentLockStatus = "api/v1/GetDevelopmentLockStatus";
            public const string GetClientInfo = "api/v1/GetClientInfo";
            public const string GetGdprInformation = "api/v1/GetGdprInformation";
            public const string GetLocalArea = "api/v1/GetLocalArea";
            public const string GetMenuItems = "api/v1/GetMenuItems";
            public const string GetPlots = "api/v1/GetPlots";
            public const string GetPlotsContainer = "api/v1/GetPlotsContainer";
            public const string Get3DSitePlan = "api/v1/GetThreeDSitePlan";
            public const string GetVRSettings = "api/v1/GetVRSettings";
            public const string GetDevelopmentSettings = "api/v1/GetDevelopmentSettings";
            public const string GetPlotStatuses = "api/v1/GetPlotStatuses";
            public const string GetGalleries = "api/v1/GetGalleries";
            public const string SendEMail = "api/v1/SendEMail";
            public const string GetStartupInformation = "api/v1/GetStartupInformation";
            public const string GetPlotListingSettings = "api/v1/GetPlotListingSettings";

            public const string GetDevelopmentInformationByPublicKey = "api/v1/GetDevelopmentInformationByPublicKey";

            /// <summary>
            /// The v2 routes have no "api/" prefix, unlike the v1 group, so they resolve to a
            /// different path under the same base URL.
            /// </summary>
            public const string CreateCustomer = "v2/CreateCustomer";
            public const string GetCustomerSelections = "v2/GetCustomerSelections";
            public const string SaveCustomerSelectionThumbnail = "v2/SaveCustomerSelectionThumbnail";
            public const string SaveCustomerSelection = "v2/SaveCustomerSelection";
            public const string DeleteCustomerSelection = "v2/DeleteCustomerSelection";
            public const string SendCustomerSelectionConfirmationEmail = "v2/SendCustomerSelectionConfirmationEmail";
            public const string ConfirmCustomerSelection = "v2/ConfirmCustomerSelection";
            public const string GetRoomConfirmationSettings = "v2/GetRoomConfirmationSettings";
            public const string GetRoomConfiguration = "v2/GetRoomConfiguration";
            public const string GetRoomDefinition = "v2/GetRoomDefinition";
            public const string GetCustomerFavourites = "v2/GetCustomerFavourites";
            public const string AddPlotsCustomerFavourites = "v2/AddPlotsCustomerFavourites";
            public const string ClearPlotsFromCustomerFavourites = "v2/ClearPlotsFromCustomerFavourites";
        }
    }
}
