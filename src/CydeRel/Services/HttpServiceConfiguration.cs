/*
 * Picks the service base URL at construction. The constructor reads a JSON config file from the
 * application's persistent data folder and maps its server endpoint text ("dev", "test" or "prod",
 * ignoring case and surrounding spaces) onto one of three fixed URLs. Any other value, a missing
 * or unreadable file, or a parse failure leaves the staging URL in place. The result is exposed
 * read-only through IHttpServiceConfiguration for BaseApiService.
 */
using System;
using System.IO;
using UnityEngine;
using Newtonsoft.Json;
using Path = System.IO.Path;

namespace CydeRel.Services
{
    public class HttpServiceConfiguration : IHttpServiceConfiguration
    {
#region Test And Staging Urls 
        private const string ProductionServiceMainUrl = @"https://calibration.example/";
        private const string TestServiceTestUrl = @"https://calibration-staging.example/";      //-- default for the DATA MANAGER SERVICE
        /// <summary>
        /// This URL carries a path segment; after BaseApiService trims the final slash, request
        /// paths go below it, as in ".../devcal/api/v1/Hawk".
        /// </summary>
        private const string DevServiceTestUrl = @"http://calibration-dev.example/devcal/";
        /// <summary>
        /// Fallback URL used before the file is read and for unrecognized endpoint values; it
        /// points at staging.
        /// </summary>
        private string defaultServiceUrl = TestServiceTestUrl;
        /// <summary>
        /// Lowercase because the endpoint value is lowercased and trimmed before it is compared
        /// with these.
        /// </summary>
        private const string DevTextValue = "dev";
        private const string TestTextValue = "test";
        private const string ProdTextValue = "prod";
#endregion Test And Staging Urls


        /// <summary>
        /// Set only inside this class during construction, and never null after it, since every
        /// path starts by assigning the default.
        /// </summary>
        public string ServiceBaseUrl { get; private set; }
        

        

        public HttpServiceConfiguration()
        {
            DetermineServerEndpointFromConfigurationFile();
        }
        

        /// <summary>
        /// Reads the json config file and sets the service url from its server endpoint
        /// </summary>
        private void DetermineServerEndpointFromConfigurationFile()
        {
            // Every failure is logged and swallowed, so construction never throws. When the file
            // is missing, unreadable or invalid, ServiceBaseUrl keeps the default URL.
            ServiceBaseUrl = defaultServiceUrl;
            try
            {
                // Called before the file lookup; if it throws, the catch below logs it and the
                // default URL stays.
                GlobalVariablesManager.EnsureCalibrationFolderExists();
                //-----------------Get the config file-----------------
                var configFilePath = Path.Combine(Application.persistentDataPath, UniversalConstantMembers.ConfigFileName + UniversalConstantMembers.FileFormat);
                if (File.Exists(configFilePath))
                {
                    var item = JsonConvert.DeserializeObject<ConfigurationDataModel>(File.ReadAllText(configFilePath));
                    

                    // A file holding only "null" deserializes to null. In that case the URL keeps
                    // the default.
                    if (item != null)
                    {
                        DetermineServerEndpoint(item.ServerEndpoint);
                        LogProcessor.Log("HttpServiceConfiguration", "Config file read: server endpoint = " + ServiceBaseUrl + " => " + configFilePath, false);
                    }
                }
                else
                {
                    // A missing file is thrown only to reach the shared catch, which logs it; the
                    // default URL remains.
                    throw new FileNotFoundException("Unable to find the file: " + UniversalConstantMembers.ConfigFileName +
                                                    UniversalConstantMembers.FileFormat);
                }
            }
            catch (Exception ex)
            {
                LogProcessor.Log("HttpServiceConfiguration", "Failed get config file: " + ex.Message, false);
            }


        }

        /// <summary>
        /// Resets to the default first, so a null, empty or unknown value such as "staging" yields
        /// the staging URL.
        /// </summary>
        private void DetermineServerEndpoint(string val)
        {
            ServiceBaseUrl = defaultServiceUrl;
            if (!string.IsNullOrEmpty(val))
            {
                // " Prod " becomes "prod" and selects the production URL.
                switch (val.ToLower().Trim())
                {
                    case HttpServiceConfiguration.DevTextValue: //-- FOR DEV
                        {
                            ServiceBaseUrl = HttpServiceConfiguration.DevServiceTestUrl;
                            break;
                        }
                    case HttpServiceConfiguration.TestTextValue: //-- FOR TEST STAGING
                        {
                            ServiceBaseUrl = HttpServiceConfiguration.TestServiceTestUrl;
                            break;
                        }
                    case HttpServiceConfiguration.ProdTextValue: //-- FOR PROD
                        {
                            ServiceBaseUrl = HttpServiceConfiguration.ProductionServiceMainUrl;
                            break;
                        }
                }
            }
            
            
        }
    }
}
