/*
 * Drives the RUISDK client through a fixed lifecycle: create the SDK, create its config, set
 * product data, start the SDK, then start a session. RuiState records how far that sequence got;
 * Start resumes from it and halts at the first failing step, so calling Start again retries only
 * the remaining steps, and Stop walks back down the same states. TextEvent sends events whenever
 * an SDK object exists, tagging them with the latest SessionId and prefixing the category with
 * SWPrefix.
 */
using System;
using System.IO;
using System.Reflection;

namespace TorveRa
{
    static class RevulyticsHelper
    {
        // Properties
        private static RUISDK_5_4_1.RUISDK ruiSDK { get; set; } = null;
        /// <summary>
        /// Moves forward only in Start and backward only in Stop, one step for each call that
        /// succeeds.
        /// </summary>
        private static ERuiState RuiState { get; set; } = ERuiState.NONE;
        /// <summary>
        /// Prepended to categories and product strings, so a category "X" is sent as "sw-X".
        /// </summary>
        private static string SWPrefix { get; } = "sw-";

        /// <summary>
        /// Generated anew by each StartSession and reused by StopSession and TextEvent.
        /// </summary>
        private static Guid SessionId { get; set; }

        /// <summary>
        /// Declared in the order Start reaches them, so each value means every earlier step
        /// succeeded.
        /// </summary>
        private enum ERuiState
        {
            NONE = 0,
            SDK_CREATED,
            CONFIG_CREATED,
            PRODUCT_SET,
            SDK_STARTED,
            SESSION_STARTED,
        }

        /// <summary>
        /// Each block runs only if the previous one left the state it needs; for example, if
        /// SetProductData fails the state stays CONFIG_CREATED, the later steps are skipped, false
        /// is returned, and the next Start begins at SetProductData.
        /// </summary>
        public static bool Start()
        {
            if (RuiState == ERuiState.NONE)
            {
                if (CreateSDK())
                {
                    RuiState = ERuiState.SDK_CREATED;
                }
            }

            if (RuiState == ERuiState.SDK_CREATED)
            {
                if (CreateConfig())
                {
                    RuiState = ERuiState.CONFIG_CREATED;
                }
            }

            if (RuiState == ERuiState.CONFIG_CREATED)
            {
                if (SetProductData())
                {
                    RuiState = ERuiState.PRODUCT_SET;
                }
            }

            if (RuiState == ERuiState.PRODUCT_SET)
            {
                if (StartSDK())
                {
                    RuiState = ERuiState.SDK_STARTED;
                }
            }

            if (RuiState == ERuiState.SDK_STARTED)
            {
                if (StartSession())
                {
                    RuiState = ERuiState.SESSION_STARTED;
                }
            }

            return (RuiState == ERuiState.SESSION_STARTED);
        }

        /// <summary>
        /// Unwinds from the current state, and the PRODUCT_SET, CONFIG_CREATED and SDK_CREATED
        /// blocks all end in DestroySDK; if StopSession fails, the state stays SESSION_STARTED,
        /// every later block is skipped and the result is false.
        /// </summary>
        public static bool Stop()
        {
            if (RuiState == ERuiState.SESSION_STARTED)
            {
                if (StopSession())
                {
                    RuiState = ERuiState.SDK_STARTED;
                }
            }

            if (RuiState == ERuiState.SDK_STARTED)
            {
                if (StopSDK())
                {
                    RuiState = ERuiState.PRODUCT_SET;
                }
            }

            if (RuiState == ERuiState.PRODUCT_SET)
            {
                if (DestroySDK())
                {
                    RuiState = ERuiState.NONE;
                }
            }

            if (RuiState == ERuiState.CONFIG_CREATED)
            {
                if (DestroySDK())
                {
                    RuiState = ERuiState.NONE;
                }
            }

            if (RuiState == ERuiState.SDK_CREATED)
            {
                if (DestroySDK())
                {
                    RuiState = ERuiState.NONE;
                }
            }

            return (RuiState == ERuiState.NONE);
        }

        private static bool CreateSDK()
        {
            // The SDK is created with the folder that holds the executing assembly.
            string addinFolder = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            bool useDev = true;
            // A constructor exception is swallowed, leaving ruiSDK null, so the method returns
            // false and Start stays at NONE.
            try
            {
                ruiSDK = new RUISDK_5_4_1.RUISDK(useDev, addinFolder, "ruiSDK_5.4.1");
            }
            catch (Exception)
            {
            }

            return (ruiSDK != null);
        }

        private static bool CreateConfig()
        {
            // Built by concatenation under the user profile, so the path ends with a backslash.
            string dataPath = Environment.GetEnvironmentVariable("USERPROFILE") + @"\AppData\Local\SyverioPlugin\";
            string orgID = "<ORG_ID>";
            string platform = "rhino-plugin";
            string stackID = "<STACK_ID>";
            string apiKey = "<API_KEY>";
            int RUI_LOG_LEVEL = 1;   // 0-NONE, 1-ERROR, 2-EVENT, 3-REQUEST_RESPONSE, 4-DEBUG, 5-ALL
            bool loadEnvJson = true;    // For SOLIDWORKS this is true, On other platform (Windows and OSX) this is set to false 
            bool directToRevulyticsSDK = true;

            if (ruiSDK == null)
                return false;

            // Any result other than RUI_RESULT_OK keeps Start at SDK_CREATED.
            return ruiSDK.CreateConfig(dataPath, orgID, platform, stackID,
                                        RUI_LOG_LEVEL, apiKey, loadEnvJson, directToRevulyticsSDK) == RUISDK_5_4_1.RUIResult.RUI_RESULT_OK;
        }

        /// <summary>
        /// Sends four product strings, each with SWPrefix, then sets the user's email as custom
        /// property 2 only if that call succeeded; true needs both calls to return RUI_RESULT_OK,
        /// and any exception yields false.
        /// </summary>
        private static bool SetProductData()
        {
            bool result = false;
            if (ruiSDK == null)
                return false;

            // PRODUCT_BUILD_LANGUAGE - is read from the system setting function - and it defaults to 'engilsh_unspecified' for anything other US/English.
            string PRODUCT_BUILD_LANGUAGE = "US English";   // Will return 'english_us' for 'US English' only

            try
            {
                BuildInfo info = new BuildInfo();

                RUISDK_5_4_1.RUIResult productDataSet = ruiSDK.SetProductData(SWPrefix + info.Production,
                                                                    SWPrefix + PRODUCT_BUILD_LANGUAGE,
                                                                    SWPrefix + info.Version,
                                                                    SWPrefix + info.Build);

                if (productDataSet == RUISDK_5_4_1.RUIResult.RUI_RESULT_OK)
                {
                    string email = Syverio.Licensing.GetUserEmail();
                    productDataSet = ruiSDK.SetCustomProperty(2u, email);
                }

                result = productDataSet == RUISDK_5_4_1.RUIResult.RUI_RESULT_OK;
            }
            catch (Exception)
            {
            }

            return result;
        }

        private static bool StartSDK()
        {
            if (ruiSDK == null)
                return false;

            return ruiSDK.StartSDK() == RUISDK_5_4_1.RUIResult.RUI_RESULT_OK;
        }

        private static bool StartSession()
        {
            if (ruiSDK == null)
                return false;

            // A new identifier for each session; StopSession must send the same string, so it is
            // kept in SessionId.
            SessionId = Guid.NewGuid();
            return ruiSDK.StartSession(SessionId.ToString()) == RUISDK_5_4_1.RUIResult.RUI_RESULT_OK;
        }

        private static bool StopSession()
        {
            if (ruiSDK == null)
                return false;

            return ruiSDK.StopSession(SessionId.ToString()) == RUISDK_5_4_1.RUIResult.RUI_RESULT_OK;
        }

        private static bool StopSDK()
        {
            if (ruiSDK == null)
                return false;

            // Only RUI_RESULT_OK lets Stop go on to DestroySDK.
            return ruiSDK.StopSDK(0) == RUISDK_5_4_1.RUIResult.RUI_RESULT_OK;
        }

        /// <summary>
        /// Only drops the reference and reports success without calling the SDK, so SDK_CREATED,
        /// CONFIG_CREATED and PRODUCT_SET all return to NONE.
        /// </summary>
        private static bool DestroySDK()
        {
            ruiSDK = null;
            return true;
        }

        /// <summary>
        /// Checks only that ruiSDK exists, not RuiState, so it can run before a session starts; it
        /// returns true only on RUI_RESULT_OK.
        /// </summary>
        public static bool TextEvent(string category, string name, string content)
        {
            if (ruiSDK == null)
                return false;

            return ruiSDK.TrackEventText(SWPrefix + category, name, content, SessionId.ToString()) == RUISDK_5_4_1.RUIResult.RUI_RESULT_OK;
        }
    }
}
