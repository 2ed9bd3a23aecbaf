/*
 * Signs the player in to Google Play Games through a persistent Unity object, then exchanges
 * requests with a rewards web service on the player's behalf. Static coroutines fill small request
 * classes, turn them into JSON with JsonUtility, encrypt and Base64-encode that text through
 * SendReady, POST the result, and read a JSON reply whose result field decides what happens next.
 * Static fields hold the shared state: DORRANOPlayer gates every request, PossessionRound (loaded
 * by UserProfileGet) chooses between fixed and random gifts, gender releases UpdateAllGifts, and
 * InChatPosting and InTrophyPosting keep chat and trophy posts one at a time. PlayerPrefs keys
 * record finished grants so later runs skip them. Static coroutines that start more coroutines
 * need a caller MonoBehaviour to start them on.
 */
using System;
using UnityEngine;
using System.Collections;
using UnityEngine.VR;
using UnityEngine.Purchasing;
using System.Linq;
using System.Collections.Generic;
using System.Text;
using System.Security.Cryptography;
using UnityEngine.Networking;
using GooglePlayGames.BasicApi;
using GooglePlayGames;
using GooglePlayGames.OurUtils;
using GooglePlayGames.BasicApi.SavedGame;
using UnityEngine.SocialPlatforms;

/// <summary>
/// Holds the state for one session in static fields. Only Start, SubscriptionChecker and the
/// sign-in callbacks need a live instance.
/// </summary>
public class SurrealDORRANOLogin : MonoBehaviour {
    /// <summary>
    /// Starts true and is cleared only in DetermineDORRANOStatus when the screen-name lookup
    /// reports a failed match. Every request coroutine checks it and does nothing while it is
    /// false.
    /// </summary>
    public static bool DORRANOPlayer = true;
    /// <summary>
    /// Set by PrintName once the active local user has a non-empty name.
    /// </summary>
    public static bool GooglePlayAuthenticated = false;
    /// <summary>
    /// Lock flag held by PostTrophies from just before its request until the reply is handled.
    /// Other PostTrophies calls wait on it with no time limit.
    /// </summary>
    public static bool InTrophyPosting = false;
    /// <summary>
    /// Counts PostTrophies passes for the session. It is incremented only inside a log message.
    /// </summary>
    public static int iTrophyPostingAttempt = 0;
    /// <summary>
    /// Lock flag held by PostChatMessage. A waiting message gives up waiting after 3 seconds and
    /// posts anyway.
    /// </summary>
    public static bool InChatPosting = false;
    /// <summary>
    /// Copied from UpdateAllGifts' argument only when that argument is above -1, so passing -1
    /// keeps the previous value.
    /// </summary>
    public static int MaxCurrentAvailableLevel = 0;
    /// <summary>
    /// Stored as the PlayerPrefs int under a pet's name when AwardDORRANOPet records a grant.
    /// Nothing in this class changes it from 0.
    /// </summary>
    public static int PetRound = 0;
    /// <summary>
    /// Loaded from the profile key "MallMatch" in UserProfileGet. Below 3, UpdateAllGifts hands out
    /// the fixed gift sets. At 3 or above it requests random possessions, using the round as the
    /// prefix of their PlayerPrefs keys.
    /// </summary>
    public static int PossessionRound = 0;  // Conforms to prestige level
    public static int PossessionPostRandomRound = 0;  // Used to track when had already awarded random possessions in current prestige level
    /// <summary>
    /// UserProfileGet sets this on a "0" reply or on a parsed value above 0. It is never cleared
    /// here.
    /// </summary>
    public static bool PrestigeLevelConfirmed = false;  // AFTER read from cufmallmatch, confirmed it vs. being defaulted
    public static bool SubscriptionStatusChecked = false;  // AFTER read from cufmallmatch, confirmed it vs. being defaulted
    public static bool Subscriber = false;  // AFTER read from cufmallmatch, subscriber status
    /// <summary>
    /// Computed once per calendar day by SubscriptionChecker and compared with LastCompletedLevel
    /// at the end of UpdateAllGifts.
    /// </summary>
    public static int iHiddenLevel = 0;  // Per Day, 1-100
    /// <summary>
    /// Null until DetermineDORRANOStatus copies it from the lookup reply, or until UpdateAllGifts
    /// forces "male" in the Windows editor. Gift sets are picked by whether it starts with a
    /// lowercase "m".
    /// </summary>
    public static string gender = null;
    /// <summary>
    /// True only while AdvanceRound is running, including when it skips the request.
    /// </summary>
    public static bool ResettingLevels = false;

    /// <summary>
    /// -1 means no level completed. The hidden level is at least 1, so -1 never triggers the
    /// hidden-level reward.
    /// </summary>
    public static int LastCompletedLevel = -1;

    /// <summary>
    /// Scratch slot that UpdateAllGifts overwrites for each level tier before it reads one entry.
    /// </summary>
    public static string[] CurrentGiftSet;

    // Gifts for males at certain level ranges
    public static string[] MaleOneTo20GiftSet = new string[] { "hat-M01122", "shirt-M01095", "coat-M01037" };
    /// <summary>
    /// In each tier array, UpdateAllGifts reads the entry at the index of the current pass.
    /// Prestige round 0 reads only entry 0, round 1 reads entries 0 and 1, and round 2 reads all
    /// three.
    /// </summary>
    public static string[] MaleTwentyOneTo40GiftSet = new string[] { "foreground-F01069", "foreground-F02069", "foreground-F03069" };
    public static string[] MaleFortyOneto60GiftSet = new string[] { "background-B01234", "background-B02234", "background-B03234" };
    public static string[] MaleSixtyOneto80GiftSet = new string[] { "cosplay-M01036", "cosplay-M02036", "cosplay-M03036" };
    /// <summary>
    /// These three names are the only values UpdateAllGifts sends to AwardDORRANOPet. Every other
    /// gift code goes to AwardPossession, so a new pet here must also be added to those string
    /// checks.
    /// </summary>
    public static string[] MaleEightyOneto100GiftSet = new string[] { "rat", "angelfish", "guineapig" };

    // Gifts for females at certain level ranges
    public static string[] FemaleOneTo20GiftSet = new string[] { "hat-F01122", "onepiece-F01035", "coat-F01037" };
    public static string[] FemaleTwentyOneTo40GiftSet = new string[] { "foreground-F01069", "foreground-F02069", "foreground-F03069" };
    public static string[] FemaleFortyOneTo60GiftSet = new string[] { "background-B01234", "background-B02234", "background-B03234" };
    public static string[] FemaleSixtyOneto80GiftSet = new string[] { "cosplay-F01036", "cosplay-F02036", "cosplay-F03036" };
    /// <summary>
    /// Same pet names as the male set, so the top tier grants the same pets whatever the gender.
    /// </summary>
    public static string[] FemaleEightyOneto100GiftSet = new string[] { "rat", "angelfish", "guineapig" };

    // Gifts for subscription - species varies by gender
    public static string SubscriptionGift = "background-B04234";
    public static string SubscriptionMalePuzzle = "cosplay-M04036";
    public static string SubscriptionFemalePuzzle = "cosplay-F04036";

    //------------------------------------------------------------------------------
    // Class to send to player-info api
    //
    public class DORRANOUserInfo
    {
        /// <summary>
        /// JsonUtility serializes public fields by name, so in every nested request class the field
        /// names are the JSON keys the service receives. Renaming one changes the wire format.
        /// </summary>
        public string screenName;
        public string gmt;
        public string reason;
        public string deviceID;
    }

    //------------------------------------------------------------------------------
    // Class to send to rewards/mprAdvanceRound api
    //
    public class DORRANOAdvanceRoundInfo
    {
        /// <summary>
        /// Only the fields AdvanceRound sets. The player is identified by deviceID alone.
        /// </summary>
        public string gmt;
        public string deviceID;
    }

    //------------------------------------------------------------------------------
    // Response of the api finding a screen-name associated via google play
    // account
    //
    public class DORRANOFromGooglePlayUserInfo
    {
        /// <summary>
        /// Reply from the screenNameFromGPN lookup. Only result, screenName and gender are read.
        /// </summary>
        public string created;
        public int funCoins;
        /// <summary>
        /// DetermineDORRANOStatus treats any text containing "found" as a failed match.
        /// </summary>
        public string result;
        public string screenName;
        /// <summary>
        /// Copied into the static gender, which releases the wait in UpdateAllGifts.
        /// </summary>
        public string gender;
    }

    //------------------------------------------------------------------------------
    // Class to send to award-trophy api
    //
    public class DORRANOUserTrophiesInfo
    {
        /// <summary>
        /// Not assigned by any method here. Requests identify the player by deviceID, which carries
        /// the Google Play user name.
        /// </summary>
        public string screenName;
        public string gmt;
        public string deviceID;
        /// <summary>
        /// PostTrophies puts its whole argument here. UpdateAllGifts always passes a single code
        /// such as "mm-floor1".
        /// </summary>
        public string trophyCodes; // comma separated list if so desired
    }

    //------------------------------------------------------------------------------
    // Class to send to send-chat api
    //
    public class DORRANOUserChatInfo
    {
        public string screenName;
        public string gmt;
        public string chatRoom;
        public string deviceID;
        public string message;
    }

    //--------------------------------------------------------------------------
    // Class to pass around pet award requests
    //
    public class DORRANOPetInfo
    {
        public string screenName;
        public string gmt;
        public string deviceID;
        /// <summary>
        /// Pet name as passed to AwardDORRANOPet, for example "rat" or "tanpuppy".
        /// </summary>
        public string pet;
    }

    //--------------------------------------------------------------------------
    // Class to pass around possession award requests
    //
    public class DORRANOPossessionInfo
    {
        public string screenName;
        public string gmt;
        public string deviceID;
        /// <summary>
        /// Gift code from the fixed gift sets. After a successful grant it is also used as the
        /// PlayerPrefs key.
        /// </summary>
        public string possessionCode;
    }

    //--------------------------------------------------------------------------
    // Classes to pass around random possession award requests and responses from same
    //
    public class DORRANORandomPossessionInfo
    {
        public string screenName;
        public string gmt;
        public string deviceID;
        /// <summary>
        /// Group name such as "mallmatch20" or "mallmatchsub". The service picks the actual item.
        /// </summary>
        public string possessionGroup;
    }
    public class DORRANORandomPossessionResponse
    {
        public string deviceID;
        public string possessionCode;
        /// <summary>
        /// The only field used beyond result. It is placed into the chat message after a successful
        /// random grant.
        /// </summary>
        public string possessionDescription;
        public string possessionGroup;
        public string screenName;
        public string gmt;
        public string result;  // success or failure for anything
    }

    //--------------------------------------------------------------------------
    // Classes to pass around setter for user profile-ish tiny database json
    //
    public class DORRANOUserProfileInfoSetRequest
    {
        public string screenName;
        public string gmt;
        public string deviceID;
        /// <summary>
        /// Profile key. UserProfileGet only acts on "MallMatch".
        /// </summary>
        public string key;
        public string value;
    }

    //--------------------------------------------------------------------------
    // Classes to pass around getter for user profile-ish tiny database json
    //
    public class DORRANOUserProfileInfoGetRequest
    {
        public string screenName;
        public string gmt;
        public string deviceID;
        public string key;
    }
    /// <summary>
    /// Shared reply shape for profile set and get. value is a string even when it holds a number.
    /// </summary>
    public class DORRANOUserProfileInfoResponse
    {
        public string screenName;
        public string gmt;
        public string deviceID;
        public string key;
        /// <summary>
        /// "0" is read as "no stored value". Any other text is parsed with Int32.Parse for the
        /// "MallMatch" key.
        /// </summary>
        public string value;
        public string result; // success or failure
    }

    /// <summary>
    /// Generic reply with only result. JsonUtility ignores any other fields the service sends back.
    /// </summary>
    public class DORRANOResponse
    {
        public string result; // success or failure for anything
    }

    //--------------------------------------------------------------------------
    void Start()
    {
        // Keeps this object across scene loads, so the sign-in callbacks and SubscriptionChecker
        // still have a live MonoBehaviour to run on.
        DontDestroyOnLoad(gameObject);

        // Sign-in finishes asynchronously. Its outcome arrives later through AuthentiCheck.
        SocialStyleLogon();

        // Runs at the same time as sign-in and does nothing until Subscriber becomes true.
        StartCoroutine(SubscriptionChecker());
    }

    //--------------------------------------------------------------------------
    // Subscription checker will watch for subscriber status being set, and
    // when found will seed random as well and calculate the hidden level
    //
    IEnumerator SubscriptionChecker()
    {
        // Waits one frame before the first check.
        yield return 0;

        // Polls once per frame. If Subscriber never becomes true, the coroutine stays parked and
        // iHiddenLevel stays 0.
        while (Subscriber == false)
            yield return 0;

        // First, seed with something unique to the player and the current time
        UnityEngine.Random.InitState(
            Animator.StringToHash(Social.Active.localUser.userName)
            + (int)System.DateTime.Now.Ticks
            );

        // And, second, if PlayerPrefs already has a hidden level for
        // the day, use that value -- prevents the hidden level being
        // re-randomized upon de-auth and re-auth
        string sDateCheck = System.DateTime.Now.ToString("MMddyyyy");
        // The MMddyyyy key is unique for each calendar day, so a restart on the same day reuses
        // the stored level and a new day draws a new one.
        if (PlayerPrefs.HasKey(sDateCheck))
        {
            iHiddenLevel = PlayerPrefs.GetInt(sDateCheck);
        }
        else
        {
            // Now the hidden level calculation -- weighted towards the lower
            // level ranges given a 100 level max
            float fRandomPercentage = UnityEngine.Random.Range(0f, 1f);
            // Weighted draw: 20% of draws pick from 1..20, 30% from 1..50, and 50% from 1..100,
            // since the int Range upper bound is excluded. For example, P(level ≤ 20) = 0.2 +
            // 0.3×0.4 + 0.5×0.2 = 0.42, and P(level 1) = 0.01 + 0.006 + 0.005 = 0.021.
            int iRandomHiddenLevel = -1;
            if (fRandomPercentage <= 0.20f)
                iRandomHiddenLevel = UnityEngine.Random.Range(1, 21);
            else if (fRandomPercentage <= 0.50f)
                iRandomHiddenLevel = UnityEngine.Random.Range(1, 51);
            else
                iRandomHiddenLevel = UnityEngine.Random.Range(1, 101);
            // Always between 1 and 100 once this branch runs, because every branch assigns a draw.
            iHiddenLevel = iRandomHiddenLevel;

            // Save the daily hidden level in player prefs so
            // next time we launch it is not changed under them
            PlayerPrefs.SetInt(sDateCheck, iHiddenLevel);
        }

        // Test case override for the test player
        if (Social.Active.localUser.userName == "demo_tester")
        {
            // Applied after the save, so the stored daily value is unchanged and this override is
            // reapplied on every run for that account.
            iHiddenLevel = 1;
        }
    }

    //--------------------------------------------------------------------------
    void Update()
    {

    }

    //--------------------------------------------------------------------------
    public static string SendReady(string source, out byte[] bb)
    {
            
        // Builds a fresh TripleDES object and MD5 hasher on each call. Nothing is cached between
        // requests.
        TripleDESCryptoServiceProvider tdes = new TripleDESCryptoServiceProvider();
        MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
        string key = "YOUR_ENCRYPTION_KEY";
        // MD5 turns the key string into 16 bytes, which TripleDES accepts as a two-part key.
        byte[] md5Hash = md5.ComputeHash(Encoding.UTF8.GetBytes(key));
        tdes.Key = md5Hash;
        // ECB mode uses no IV, so equal plaintext blocks always give equal ciphertext. Padding is
        // the provider default.
        tdes.Mode = CipherMode.ECB;
        byte[] dtext = Encoding.UTF8.GetBytes(source);
        // Hands back the unencrypted UTF-8 bytes. Every caller here passes a throwaway variable
        // and ignores them.
        bb = dtext;
        // Output size grows in 8-byte blocks. A 20-byte JSON text pads to 24 bytes, which Base64
        // turns into 32 characters.
        return Convert.ToBase64String(tdes.CreateEncryptor().TransformFinalBlock(dtext, 0, dtext.Length));

    }

    //--------------------------------------------------------------------------
    public static IEnumerator PostChatMessage(string sMessage)
    {
        // Defers one frame so the caller's frame finishes first.
        yield return 0;

        // The start time is taken once, so the 3 second limit covers the whole wait.
        float fTime = Time.time;
        // Wait while another message is posting, but time out after a while
        while (InChatPosting && Time.time - fTime < 3f)
            yield return 0;

        // Only logs. The message is still sent after the timeout, so two chat posts can then
        // overlap.
        if (Time.time - fTime >= 3f)
            Debug.LogWarning("chat was timing out for message " + sMessage + " at " + System.DateTime.Now);

        // Claimed whether or not a request follows, and released at the end.
        InChatPosting = true;

        if (!DORRANOPlayer)
            Debug.LogWarning("non DORRANO player for message " + sMessage + " at " + System.DateTime.Now);

        if (DORRANOPlayer)
        {
            Debug.LogWarning("DORRANO player for message " + sMessage + " at " + System.DateTime.Now);

            SurrealDORRANOLogin.DORRANOUserChatInfo ourDORRANOUserInfo =
                new SurrealDORRANOLogin.DORRANOUserChatInfo();
            // Identifies the player by Google Play user name. The screenName field is left unset.
            ourDORRANOUserInfo.deviceID = Social.Active.localUser.userName;
            // ToString uses the current culture's date format, so the text varies by device
            // locale.
            ourDORRANOUserInfo.gmt = System.DateTime.UtcNow.ToString();
            ourDORRANOUserInfo.chatRoom = "mallMatchen";
            ourDORRANOUserInfo.message = sMessage;


            string sIn = JsonUtility.ToJson(ourDORRANOUserInfo);
            byte[] bbb = null;
            string sOut = SurrealDORRANOLogin.SendReady(sIn, out bbb);

            string sURL = "http://api.rewards-service.example/rewards/sendChat";

            Debug.LogWarning("url was " + sURL + " at " + System.DateTime.Now);
            Debug.LogWarning("sin was " + sIn + " and sout was " + sOut + " at " + System.DateTime.Now);

            // The body is the Base64 ciphertext from SendReady, not the JSON itself.
            UnityEngine.Networking.UnityWebRequest www = UnityWebRequest.Post(sURL, sOut);
            // Yielding the send operation resumes this coroutine when the request completes. The
            // isDone loop below only guards against resuming early.
            yield return www.Send();

            // isError covers transport failures such as no connection. An HTTP error status still
            // lands in the success branch with its response code.
            if (www.isError)
            {
                Debug.LogWarning("www error code was " + www.error + " at " + System.DateTime.Now);
            }
            else
            {
                while (!www.isDone)
                    yield return 0;
            }


            if (!www.isError)
            {
                Debug.LogWarning("response was " + www.responseCode + " at " + System.DateTime.Now);
                Debug.LogWarning(www.downloadHandler.text + " at " + System.DateTime.Now);

                SurrealDORRANOLogin.DORRANOResponse theResponse = null;
                // The parse is guarded because a non-JSON body, such as an HTML error page, makes
                // FromJson throw ArgumentException.
                try
                {
                    theResponse = JsonUtility.FromJson<SurrealDORRANOLogin.DORRANOResponse>(www.downloadHandler.text);
                }
                catch (ArgumentException)
                {
                    Debug.LogWarning("response was not json at " + System.DateTime.Now);
                }

                // Any reply other than a case-insensitive "success", including a missing result,
                // is logged as a failed post. Nothing is retried.
                if (theResponse == null || theResponse.result == null || theResponse.result.ToLower() != "success")
                {
                    Debug.LogWarning("cant update chat for " + ourDORRANOUserInfo.deviceID
                        + " at " + System.DateTime.Now);
                }
                else
                {
                    Debug.LogWarning("Updated chat for " + ourDORRANOUserInfo.deviceID
                        + " at " + System.DateTime.Now);
                }
            }
        }

        // Released on every path that reaches here. If the coroutine is stopped before this line,
        // the flag stays set and later posts proceed only after their 3 second wait.
        InChatPosting = false;
    }

    //--------------------------------------------------------------------------
    public static IEnumerator DetermineDORRANOStatus()
    {
        // Waits one frame before reading the local user.
        yield return 0;

        if (DORRANOPlayer)
        {
            // Now try to find the user by google play auth name. This assumes
            // Google Play has the proper logged-in account for us
            string sGooglePlayName = Social.Active.localUser.userName;
            // The user name is appended to the path as it is.
            string sURL = "http://api.rewards-service.example/rewards/screenNameFromGPN/" + sGooglePlayName;

            Debug.LogWarning("url was " + sURL + " at " + System.DateTime.Now);

            UnityEngine.Networking.UnityWebRequest www = UnityWebRequest.Get(sURL);
            // Plain GET with no encrypted body, unlike the POST requests.
            yield return www.Send();

            if (www.isError)
            {
                Debug.LogWarning("www error code was " + www.error + " at " + System.DateTime.Now);
            }
            else
            {
                while (!www.isDone)
                    yield return 0;
            }


            if (!www.isError)
            {
                Debug.LogWarning("response was " + www.responseCode + " at " + System.DateTime.Now);
                Debug.LogWarning(www.downloadHandler.text + " at " + System.DateTime.Now);
                
                // 404 means no record. DORRANOPlayer then keeps its current value and no profile
                // or gender is loaded, so UpdateAllGifts keeps waiting.
                if (www.responseCode != 404)
                {
                    SurrealDORRANOLogin.DORRANOFromGooglePlayUserInfo ourDORRANOUserInfo =
                        JsonUtility.FromJson<SurrealDORRANOLogin.DORRANOFromGooglePlayUserInfo>(www.downloadHandler.text);
                    // A result containing "found" turns off every later request for the session.
                    // Any other result is taken as a match.
                    if (ourDORRANOUserInfo.result.Contains("found") == true)
                    {
                        Debug.LogWarning("Couldn't find " + Social.Active.localUser.userName
                            + " on Tornetra at " + System.DateTime.Now);
                        DORRANOPlayer = false;
                    }
                    else
                    {
                        Debug.LogWarning("Found " + ourDORRANOUserInfo.screenName + " from " +
                            Social.Active.localUser.userName + " at " + System.DateTime.Now);

                        // Pull down user profile information for player
                        yield return UserProfileGet("MallMatch");
                        Debug.LogWarning("possession round " + PossessionRound + " at " +
                            System.DateTime.Now);
                        gender = ourDORRANOUserInfo.gender;
                    }
                }
            }
        }
    }

    //--------------------------------------------------------------------------
    public static void DorranoGoogleAchievementsReportingCallback(bool bSuccess)
    {
        // Used as the completion callback for floor achievement reports. It only logs the outcome.
        Debug.LogWarning("received callback from achievement report, success was " + bSuccess
            + " at " + System.DateTime.Now);
    }

    /// <summary>
    /// Grants level-based gifts, trophies, achievements, prestige and the hidden-level reward.
    /// Gifts are keyed on MaxPlayableLevel, which must be 20, 40, 60, 80 or 100 or more for each
    /// tier. caller is the MonoBehaviour that runs the award coroutines.
    /// </summary>
    public static IEnumerator UpdateAllGifts(int MaxPlayableLevel, MonoBehaviour caller)
    {
        yield return 0;

        // In the Windows editor no lookup supplies gender, so it is forced here to let the wait
        // below finish.
        if (Application.platform == RuntimePlatform.WindowsEditor)
        {
            gender = "male";
        }

        // Need to also wait for gender, which may come down after step above
        while (gender == null || gender == string.Empty)
            yield return 0;

        Debug.LogWarning("MAX playable is " + MaxPlayableLevel
            + " gender is " + gender
            + "  Social is " + Social.Active.localUser.userName
            + " Mall Match is " + PossessionRound
            + " at " + System.DateTime.Now);

        // Check if MaxPlayerLevel is set as reasonable to pass along
        if (MaxPlayableLevel > -1)
            MaxCurrentAvailableLevel = MaxPlayableLevel;


        // Pieces of checks logic:
        // 1) prestige round must be below 3 for the fixed gift sets
        // 2) level requirements need to match
        // 3) achievement must not be in playerprefs already
        // 4) gift must not be in playerprefs already
        // 5) call DORRANO-side award
        if (PossessionRound < 3)  // Works so long as PossessionRound conforms
        {
            int iAllGiftIndex = 0;
            // Each pass yields between tiers, so a full pass spans several frames.
            while (iAllGiftIndex < 3)
            {
                yield return 0;  // Give previous things a chance

                // Gifts beyond the current prestige level are not granted yet
                if (iAllGiftIndex > PossessionRound)
                    break;

                if (gender != string.Empty && gender != null)
                {
                    // "demo_tester" reaches every tier whatever the level. Example: a male player
                    // at level 45 in round 0 gets "hat-M01122" and "foreground-F01069" but no
                    // higher tiers.
                    if (MaxPlayableLevel >= 20 || Social.Active.localUser.userName == "demo_tester")
                    {
                        CurrentGiftSet = gender.StartsWith("m") ?
                            MaleOneTo20GiftSet : FemaleOneTo20GiftSet;

                        string sAward = String.Empty;
                        if (iAllGiftIndex < 3)
                            sAward = CurrentGiftSet[iAllGiftIndex];


                        Debug.LogWarning("checking levels and achievements for > 20  at " +
                             System.DateTime.Now);

                        // The flag is written before the report, so a report that fails is not
                        // retried on later calls.
                        if (PlayerPrefs.HasKey("ACHIEVEMENT_ID_FLOOR_1") == false)
                        {
                            PlayerPrefs.SetString("ACHIEVEMENT_ID_FLOOR_1", "granted");
                            Social.Active.ReportProgress(GPGSIds.achievement_floor_1, 100.0f, DorranoGoogleAchievementsReportingCallback);
                        }

                        if (DORRANOPlayer)
                        {
                            Debug.LogWarning("Adjusted needed trophies for level " + MaxPlayableLevel +
                                " 20 slot at " + System.DateTime.Now);

                            // This trophy is posted on every pass and every call with no local
                            // check. PostTrophies runs the posts one at a time.
                            caller.StartCoroutine(PostTrophies("mm-floor1", 0f));

                            // The three pet names go to AwardDORRANOPet and everything else goes
                            // to AwardPossession. Both record the code in PlayerPrefs only after
                            // the service accepts it, so a refused grant is requested again on the
                            // next call.
                            if (sAward != "rat" && sAward != "angelfish" && sAward != "guineapig")
                            {
                                // Don't award the same thing more than once, guard for
                                // the 20 slot-based rewards which come im 3 per round
                                if (PlayerPrefs.HasKey(sAward) == false)
                                    caller.StartCoroutine(AwardPossession(sAward, 1f, caller));
                            }
                            else
                            {
                                // Don't award pet more than once per round
                                if (PlayerPrefs.HasKey(sAward) == false)
                                    caller.StartCoroutine(AwardDORRANOPet(sAward, 1f, caller));
                            }
                        }
                    }
                }

                yield return 0;
                
                if (gender != string.Empty && gender != null)
                {
                    // Second tier: needs level 40, uses the second gift arrays, and posts its
                    // trophy after 1 second.
                    if (MaxPlayableLevel >= 40 || Social.Active.localUser.userName == "demo_tester")
                    {
                        CurrentGiftSet = gender.StartsWith("m") ?
                            MaleTwentyOneTo40GiftSet : FemaleTwentyOneTo40GiftSet;

                        string sAward = String.Empty;
                        if (iAllGiftIndex < 3)
                            sAward = CurrentGiftSet[iAllGiftIndex];


                        if (PlayerPrefs.HasKey("ACHIEVEMENT_ID_FLOOR_2") == false)
                        {
                            PlayerPrefs.SetString("ACHIEVEMENT_ID_FLOOR_2", "granted");
                            Social.Active.ReportProgress(GPGSIds.achievement_floor_2, 100.0f, DorranoGoogleAchievementsReportingCallback);
                        }

                        if (DORRANOPlayer)
                        {
                            Debug.LogWarning("Adjusted needed trophies for level " + MaxPlayableLevel +
                                " 40 slot at " + System.DateTime.Now);

                            // The trophy delays (0, 1, 6, 6, 10 seconds by tier) space out the
                            // posts made during one pass.
                            caller.StartCoroutine(PostTrophies("mm-floor2", 1f));

                            if (sAward != "rat" && sAward != "angelfish" && sAward != "guineapig")
                            {
                                // Don't award the same thing more than once, guard for
                                // the 20 slot-based rewards which come im 3 per round
                                if (PlayerPrefs.HasKey(sAward) == false)
                                    caller.StartCoroutine(AwardPossession(sAward, 1f, caller));
                            }
                            else
                            {
                                // Don't award pet more than once per round
                                if (PlayerPrefs.HasKey(sAward) == false)
                                    caller.StartCoroutine(AwardDORRANOPet(sAward, 1f, caller));
                            }
                        }
                    }
                }

                yield return 0;

                if (gender != string.Empty && gender != null)
                {
                    // Third tier: needs level 60.
                    if (MaxPlayableLevel >= 60 || Social.Active.localUser.userName == "demo_tester")
                    {
                        CurrentGiftSet = gender.StartsWith("m") ?
                            MaleFortyOneto60GiftSet : FemaleFortyOneTo60GiftSet;

                        string sAward = String.Empty;
                        if (iAllGiftIndex < 3)
                            sAward = CurrentGiftSet[iAllGiftIndex];


                        if (PlayerPrefs.HasKey("ACHIEVEMENT_ID_FLOOR_3") == false)
                        {
                            PlayerPrefs.SetString("ACHIEVEMENT_ID_FLOOR_3", "granted");
                            Social.Active.ReportProgress(GPGSIds.achievement_floor_3, 100.0f, DorranoGoogleAchievementsReportingCallback);
                        }

                        if (DORRANOPlayer)
                        {
                            Debug.LogWarning("Adjusted needed trophies for level " + MaxPlayableLevel +
                                " 61 slot at " + System.DateTime.Now);

                            caller.StartCoroutine(PostTrophies("mm-floor3", 6f));

                            if (sAward != "rat" && sAward != "angelfish" && sAward != "guineapig")
                            {
                                // Don't award the same thing more than once, guard for
                                // the 20 slot-based rewards which come im 3 per round
                                if (PlayerPrefs.HasKey(sAward) == false)
                                    caller.StartCoroutine(AwardPossession(sAward, 1f, caller));
                            }
                            else
                            {
                                // Don't award pet more than once per round
                                if (PlayerPrefs.HasKey(sAward) == false)
                                    caller.StartCoroutine(AwardDORRANOPet(sAward, 1f, caller));
                            }
                        }
                    }
                }

                yield return 0;

                if (gender != string.Empty && gender != null)
                {
                    // Fourth tier: needs level 80.
                    if (MaxPlayableLevel >= 80 || Social.Active.localUser.userName == "demo_tester")
                    {
                        CurrentGiftSet = gender.StartsWith("m") ?
                            MaleSixtyOneto80GiftSet : FemaleSixtyOneto80GiftSet;

                        string sAward = String.Empty;
                        if (iAllGiftIndex < 3)
                            sAward = CurrentGiftSet[iAllGiftIndex];


                        if (PlayerPrefs.HasKey("ACHIEVEMENT_ID_FLOOR_4") == false)
                        {
                            PlayerPrefs.SetString("ACHIEVEMENT_ID_FLOOR_4", "granted");
                            Social.Active.ReportProgress(GPGSIds.achievement_floor_4, 100.0f, DorranoGoogleAchievementsReportingCallback);
                        }

                        if (DORRANOPlayer)
                        {
                            Debug.LogWarning("Adjusted needed trophies for level " + MaxPlayableLevel +
                                " 81 slot at " + System.DateTime.Now);

                            caller.StartCoroutine(PostTrophies("mm-floor4", 6f));

                            if (sAward != "rat" && sAward != "angelfish" && sAward != "guineapig")
                            {
                                // Don't award the same thing more than once, guard for
                                // the 20 slot-based rewards which come im 3 per round
                                if (PlayerPrefs.HasKey(sAward) == false)
                                    caller.StartCoroutine(AwardPossession(sAward, 1f, caller));
                            }
                            else
                            {
                                // Don't award pet more than once per round
                                if (PlayerPrefs.HasKey(sAward) == false)
                                    caller.StartCoroutine(AwardDORRANOPet(sAward, 1f, caller));
                            }
                        }
                    }
                }

                yield return 0;

                if (gender != string.Empty && gender != null)
                {
                    // Top tier: needs level 100. Its gift sets hold only pet names, so this tier
                    // always goes to AwardDORRANOPet.
                    if (MaxPlayableLevel >= 100 || Social.Active.localUser.userName == "demo_tester")
                    {
                        CurrentGiftSet = gender.StartsWith("m") ?
                            MaleEightyOneto100GiftSet : FemaleEightyOneto100GiftSet;

                        string sAward = String.Empty;
                        if (iAllGiftIndex < 3)
                            sAward = CurrentGiftSet[iAllGiftIndex];


                        if (PlayerPrefs.HasKey("ACHIEVEMENT_ID_FLOOR_5") == false)
                        {
                            PlayerPrefs.SetString("ACHIEVEMENT_ID_FLOOR_5", "granted");
                            Social.Active.ReportProgress(GPGSIds.achievement_floor_5, 100.0f, DorranoGoogleAchievementsReportingCallback);
                        }

                        if (DORRANOPlayer)
                        {
                            Debug.LogWarning("Adjusted needed trophies for level " + MaxPlayableLevel +
                                " 100 slot at " + System.DateTime.Now);

                            caller.StartCoroutine(PostTrophies("mm-floor5", 10f));

                            if (sAward != "rat" && sAward != "angelfish" && sAward != "guineapig")
                            {
                                // Don't award the same thing more than once, guard for
                                // the 20 slot-based rewards which come im 3 per round
                                if (PlayerPrefs.HasKey(sAward) == false)
                                    caller.StartCoroutine(AwardPossession(sAward, 1f, caller));
                            }
                            else
                            {
                                // Don't award pet more than once per round
                                if (PlayerPrefs.HasKey(sAward) == false)
                                    caller.StartCoroutine(AwardDORRANOPet(sAward, 1f, caller));
                            }
                        }
                    }
                }

                // Moves to the next pass. The loop also ends at 3, matching the three entries in
                // each gift array.
                ++iAllGiftIndex;
            }
        }
        else  // Post prestige levels will just award one item per level
        {
            // Very specific naming convention to use with player prefs so all other granted
            // values will be first-time-only and so only be granted one per post-prestige
            // round
            if (MaxPlayableLevel >= 20 || Social.Active.localUser.userName == "demo_tester")
            {
                string sKey = PossessionRound.ToString() + ".mallmatch20";
                // AwardRandomPossession writes this key only after a successful grant, so a
                // refused grant is requested again on the next call.
                if (PlayerPrefs.HasKey(sKey) == false)
                    caller.StartCoroutine(AwardRandomPossession("mallmatch20", sKey, 1f, caller));
            }
            if (MaxPlayableLevel >= 40 || Social.Active.localUser.userName == "demo_tester")
            {
                string sKey = PossessionRound.ToString() + ".mallmatch40";
                if (PlayerPrefs.HasKey(sKey) == false)
                    caller.StartCoroutine(AwardRandomPossession("mallmatch40", sKey, 1f, caller));
            }
            if (MaxPlayableLevel >= 60 || Social.Active.localUser.userName == "demo_tester")
            {
                string sKey = PossessionRound.ToString() + ".mallmatch60";
                if (PlayerPrefs.HasKey(sKey) == false)
                    caller.StartCoroutine(AwardRandomPossession("mallmatch60", sKey, 1f, caller));
            }
            if (MaxPlayableLevel >= 80 || Social.Active.localUser.userName == "demo_tester")
            {
                string sKey = PossessionRound.ToString() + ".mallmatch80";
                if (PlayerPrefs.HasKey(sKey) == false)
                    caller.StartCoroutine(AwardRandomPossession("mallmatch80", sKey, 1f, caller));
            }
            if (MaxPlayableLevel >= 100 || Social.Active.localUser.userName == "demo_tester")
            {
                string sKey = PossessionRound.ToString() + ".mallmatch100";
                if (PlayerPrefs.HasKey(sKey) == false)
                    caller.StartCoroutine(AwardRandomPossession("mallmatch100", sKey, 1f, caller));
            }
        }

        // Prestige is turned on when all levels are reached, or always in the
        // editor, or for the test accounts at any level
        bool bCheckPrestigeForTesters =
            Application.platform == RuntimePlatform.WindowsEditor ? true :
            (
            (Social.Active.localUser.userName == "demo_tester" || Social.Active.localUser.userName == "demo_tester_b")
            &&
            MaxPlayableLevel >= 1
            );
        if (MaxPlayableLevel >= 100 || bCheckPrestigeForTesters)
        {
            // A PrestigeSetter must exist in the loaded scene. Otherwise the lookup returns null
            // and the next line throws.
            PrestigeSetter ourPrestigeSetter = FindObjectOfType<PrestigeSetter>();
            ourPrestigeSetter.TurnOnPrestige();
        }


        // Hidden level reward when the last completed level is the daily
        // hidden level
        Debug.LogWarning("LastCompleted " + LastCompletedLevel + " and hidden " + iHiddenLevel +
            " at " + System.DateTime.Now);
        // Runs only when the last completed level equals the day's hidden level, which is 0 until
        // SubscriptionChecker has run.
        if (LastCompletedLevel == iHiddenLevel)
        {
            // The "tanpuppy" key is written before the request is made, so this pet is requested
            // at most once per device even if the request fails.
            if (PlayerPrefs.HasKey("tanpuppy") == false)
            {
                // Pick out the date range just in case this is checked beyond
                // its brief window of opportunity
                if (System.DateTime.Now.Month <= 2)
                {
                    if (System.DateTime.Now.Year == 2018)
                    {
                        PlayerPrefs.SetString("tanpuppy", "granted");
                        caller.StartCoroutine(AwardDORRANOPet("tanpuppy", 1f, caller));
                    }
                }
            }

            // Also award subscriber possession of random type, at most once
            // per month and prestige round
            if (PossessionRound >= 3)
            {
                if (System.DateTime.Now.Month >= 3 || System.DateTime.Now.Year > 2018)
                {
                    string sRewardGroup = PossessionRound.ToString() + ".mallmatchsub";
                    // Month and year are joined with no separator, for example month 7 followed by
                    // the four-digit year. The key therefore changes every month.
                    string sPossessionPostRandomRoundMarker = System.DateTime.Now.Month.ToString() + System.DateTime.Now.Year.ToString();
                    // Both keys must be absent. The per-round key is written only on success, but
                    // the monthly marker below is written straight away.
                    if (PlayerPrefs.HasKey(sRewardGroup) == false &&
                        PlayerPrefs.HasKey(sPossessionPostRandomRoundMarker) == false)
                    {
                        caller.StartCoroutine(AwardRandomPossession("mallmatchsub", sRewardGroup, 1f, caller));
                        // Written as soon as the request starts, so a failed request still blocks
                        // another try until next month.
                        PlayerPrefs.SetString(sPossessionPostRandomRoundMarker, sPossessionPostRandomRoundMarker);
                    }
                }
            }
        }
    }

    //--------------------------------------------------------------------------
    public static IEnumerator AwardDORRANOPet(string petName, float fSeconds, MonoBehaviour caller)
    {
        // Waits one frame and then the given delay, so several awards started in the same frame
        // are staggered.
        yield return 0;
        yield return new WaitForSeconds(fSeconds);

        if (DORRANOPlayer)
        {
            SurrealDORRANOLogin.DORRANOPetInfo ourDORRANOUserInfo =
                new SurrealDORRANOLogin.DORRANOPetInfo();
            // Like the other requests, the player is sent as the Google Play user name in
            // deviceID.
            ourDORRANOUserInfo.deviceID = Social.Active.localUser.userName;
            ourDORRANOUserInfo.gmt = System.DateTime.UtcNow.ToString();
            ourDORRANOUserInfo.pet = petName;


            string sIn = JsonUtility.ToJson(ourDORRANOUserInfo);
            byte[] bbb = null;
            string sOut = SurrealDORRANOLogin.SendReady(sIn, out bbb);

            string sURL = "http://api.rewards-service.example/rewards/awardPet";

            Debug.LogWarning("url was " + sURL + " at " + System.DateTime.Now);
            Debug.LogWarning("sin was " + sIn + " and sout was " + sOut + " at " + System.DateTime.Now);

            UnityEngine.Networking.UnityWebRequest www = UnityWebRequest.Post(sURL, sOut);
            yield return www.Send();

            if (www.isError)
            {
                Debug.LogWarning("www error code was " + www.error + " at " + System.DateTime.Now);
            }
            else
            {
                while (!www.isDone)
                    yield return 0;
            }


            if (!www.isError)
            {
                Debug.LogWarning("response was " + www.responseCode + " at " + System.DateTime.Now);
                Debug.LogWarning(www.downloadHandler.text + " at " + System.DateTime.Now);

                // A body that is not JSON makes FromJson throw here and ends the coroutine without
                // recording anything.
                SurrealDORRANOLogin.DORRANOResponse theResponse =
                    JsonUtility.FromJson<SurrealDORRANOLogin.DORRANOResponse>(www.downloadHandler.text);

                // Only these four results count as failure. Any other text, including ones not
                // listed, is treated as a grant.
                if (theResponse.result.ToLower() == "unknown" ||
                    theResponse.result.ToLower() == "user not found" ||
                    theResponse.result.ToLower() == "reached limit" ||
                    theResponse.result.ToLower() == "pet code not found")
                {
                    Debug.LogWarning("pet award for " + petName + " failed at " +
                        System.DateTime.Now);

                    // Only "alpaca" is recorded on "reached limit", which stops it being requested
                    // in every later session.
                    if (petName == "alpaca" && PlayerPrefs.HasKey(petName) == false && theResponse.result.ToLower() == "reached limit")
                        PlayerPrefs.SetInt(petName, PetRound);

                    // Otherwise nothing, will get retried in next session
                }
                else
                {
                    // Storing the pet name in PlayerPrefs is what makes UpdateAllGifts' HasKey
                    // check skip this pet from then on.
                    PlayerPrefs.SetInt(petName, PetRound);
                    Debug.LogWarning("Set pet round to " + PetRound + " for " + petName
                        + " at " + System.DateTime.Now);
                }
            }
        }
    }

    //--------------------------------------------------------------------------
    public static IEnumerator AwardPossession(string possessionCode, float fSeconds, MonoBehaviour caller)
    {
        // Same one-frame-plus-delay start as AwardDORRANOPet.
        yield return 0;
        yield return new WaitForSeconds(fSeconds);

        if (DORRANOPlayer)
        {
            SurrealDORRANOLogin.DORRANOPossessionInfo ourDORRANOUserInfo =
                new SurrealDORRANOLogin.DORRANOPossessionInfo();
            ourDORRANOUserInfo.deviceID = Social.Active.localUser.userName;
            ourDORRANOUserInfo.gmt = System.DateTime.UtcNow.ToString();
            ourDORRANOUserInfo.possessionCode = possessionCode;


            string sIn = JsonUtility.ToJson(ourDORRANOUserInfo);
            byte[] bbb = null;
            string sOut = SurrealDORRANOLogin.SendReady(sIn, out bbb);

            string sURL = "http://api.rewards-service.example/rewards/awardPossession";

            Debug.LogWarning("url was " + sURL + " at " + System.DateTime.Now);
            Debug.LogWarning("sin was " + sIn + " and sout was " + sOut + " at " + System.DateTime.Now);

            UnityEngine.Networking.UnityWebRequest www = UnityWebRequest.Post(sURL, sOut);
            yield return www.Send();

            if (www.isError)
            {
                Debug.LogWarning("www error code was " + www.error + " at " + System.DateTime.Now);
            }
            else
            {
                while (!www.isDone)
                    yield return 0;
            }


            if (!www.isError)
            {
                Debug.LogWarning("response was " + www.responseCode + " at " + System.DateTime.Now);
                Debug.LogWarning(www.downloadHandler.text + " at " + System.DateTime.Now);

                SurrealDORRANOLogin.DORRANOResponse theResponse =
                    JsonUtility.FromJson<SurrealDORRANOLogin.DORRANOResponse>(www.downloadHandler.text);

                // Only a case-insensitive "success" records the grant. Every other result is
                // logged and requested again later.
                switch (theResponse.result.ToLower())
                {
                    case "success" :
                        // Announces the grant on chat, which waits behind any chat post already in
                        // progress.
                        caller.StartCoroutine(PostChatMessage("earned a trophy and a new gift for finishing a set in prestige level " + PossessionRound));
                        // The PlayerPrefs key is the gift code itself, and the stored value is the
                        // prestige round it was granted in.
                        PlayerPrefs.SetInt(possessionCode, PossessionRound);
                        break;
                    default:
                        Debug.LogWarning("failed to grant possession " + possessionCode + " at " +
                            System.DateTime.Now);
                        break;
                }
            }
        }
    }

    //--------------------------------------------------------------------------
    public static IEnumerator AwardRandomPossession(string possessionGroupCode, string sKey, float fSeconds, MonoBehaviour caller)
    {
        yield return 0;
        yield return new WaitForSeconds(fSeconds);

        if (DORRANOPlayer)
        {
            SurrealDORRANOLogin.DORRANORandomPossessionInfo ourDORRANOUserInfo =
                new SurrealDORRANOLogin.DORRANORandomPossessionInfo();
            ourDORRANOUserInfo.deviceID = Social.Active.localUser.userName;
            ourDORRANOUserInfo.gmt = System.DateTime.UtcNow.ToString();
            ourDORRANOUserInfo.possessionGroup = possessionGroupCode;


            string sIn = JsonUtility.ToJson(ourDORRANOUserInfo);
            byte[] bbb = null;
            string sOut = SurrealDORRANOLogin.SendReady(sIn, out bbb);

            string sURL = "http://api.rewards-service.example/rewards/awardRandomPossession";

            Debug.LogWarning("url was " + sURL + " at " + System.DateTime.Now);
            Debug.LogWarning("sin was " + sIn + " and sout was " + sOut + " at " + System.DateTime.Now);

            UnityEngine.Networking.UnityWebRequest www = UnityWebRequest.Post(sURL, sOut);
            yield return www.Send();

            if (www.isError)
            {
                Debug.LogWarning("www error code was " + www.error + " at " + System.DateTime.Now);
            }
            else
            {
                while (!www.isDone)
                    yield return 0;
            }


            if (!www.isError)
            {
                Debug.LogWarning("response was " + www.responseCode + " at " + System.DateTime.Now);
                Debug.LogWarning(www.downloadHandler.text + " at " + System.DateTime.Now);

                // The reply also carries the description, which is needed because the server picks
                // the item at random.
                SurrealDORRANOLogin.DORRANORandomPossessionResponse theResponse =
                    JsonUtility.FromJson<SurrealDORRANOLogin.DORRANORandomPossessionResponse>(www.downloadHandler.text);

                // Wants description, since the item is randomly selected
                // server-side
                switch (theResponse.result.ToLower())
                {
                    case "success":
                        caller.StartCoroutine(PostChatMessage("earned a " + theResponse.possessionDescription + " for finishing a set in prestige level " + PossessionRound));
                        // Stores the round under the group name, such as "mallmatch40". Later
                        // rounds overwrite this value.
                        PlayerPrefs.SetInt(possessionGroupCode, PossessionRound);
                        // Sets the round-prefixed key that UpdateAllGifts checks, so this group is
                        // not requested again this round.
                        PlayerPrefs.SetString(sKey, "yes");
                        break;
                    default:
                        Debug.LogWarning("failed to grant possession " + possessionGroupCode + " at " +
                            System.DateTime.Now);
                        break;
                }
            }
        }
    }


    //------------------------------------------------------------------------
    public static IEnumerator UserProfileSet(string key, string value )
    {
        // Sends one profile key and value. No shared state changes whatever the reply.
        yield return 0;

        if (DORRANOPlayer)
        {
            SurrealDORRANOLogin.DORRANOUserProfileInfoSetRequest ourDORRANOUserInfo =
                new SurrealDORRANOLogin.DORRANOUserProfileInfoSetRequest();
            ourDORRANOUserInfo.deviceID = Social.Active.localUser.userName;
            ourDORRANOUserInfo.gmt = System.DateTime.UtcNow.ToString();
            ourDORRANOUserInfo.key = key;
            ourDORRANOUserInfo.value = value;


            string sIn = JsonUtility.ToJson(ourDORRANOUserInfo);
            byte[] bbb = null;
            string sOut = SurrealDORRANOLogin.SendReady(sIn, out bbb);

            string sURL = "http://api.rewards-service.example/rewards/userProfileSet";

            Debug.LogWarning("url was " + sURL + " at " + System.DateTime.Now);
            Debug.LogWarning("sin was " + sIn + " and sout was " + sOut + " at " + System.DateTime.Now);

            UnityEngine.Networking.UnityWebRequest www = UnityWebRequest.Post(sURL, sOut);
            yield return www.Send();

            if (www.isError)
            {
                Debug.LogWarning("www error code was " + www.error + " at " + System.DateTime.Now);
            }
            else
            {
                while (!www.isDone)
                    yield return 0;
            }


            if (!www.isError)
            {
                Debug.LogWarning("response was " + www.responseCode + " at " + System.DateTime.Now);
                Debug.LogWarning(www.downloadHandler.text + " at " + System.DateTime.Now);

                SurrealDORRANOLogin.DORRANOUserProfileInfoResponse theResponse =
                    JsonUtility.FromJson<SurrealDORRANOLogin.DORRANOUserProfileInfoResponse>(www.downloadHandler.text);

                // A failure is only logged. The value is not resent.
                if (theResponse.result.ToLower() != "success")
                {
                    Debug.LogWarning("Failed to update key " + key + " for player " + Social.Active.localUser.userName
                        + " at " + System.DateTime.Now);
                }
            }
        }
    }

    //------------------------------------------------------------------------
    public static IEnumerator UserProfileGet(string key)
    {
        // Reads one profile key. Only "MallMatch" changes state, by setting PossessionRound and
        // PrestigeLevelConfirmed.
        yield return 0;

        if (DORRANOPlayer)
        {
            SurrealDORRANOLogin.DORRANOUserProfileInfoGetRequest ourDORRANOUserInfo =
                new SurrealDORRANOLogin.DORRANOUserProfileInfoGetRequest();
            ourDORRANOUserInfo.deviceID = Social.Active.localUser.userName;

            // In the Windows editor the test account's profile is read in place of the local
            // user's.
            if (Application.platform == RuntimePlatform.WindowsEditor)
            {
                ourDORRANOUserInfo.deviceID = "demo_tester";
            }

            ourDORRANOUserInfo.gmt = System.DateTime.UtcNow.ToString();
            ourDORRANOUserInfo.key = key;


            string sIn = JsonUtility.ToJson(ourDORRANOUserInfo);
            byte[] bbb = null;
            string sOut = SurrealDORRANOLogin.SendReady(sIn, out bbb);

            string sURL = "http://api.rewards-service.example/rewards/userProfileGet";

            Debug.LogWarning("url was " + sURL + " at " + System.DateTime.Now);
            Debug.LogWarning("sin was " + sIn + " and sout was " + sOut + " at " + System.DateTime.Now);

            UnityEngine.Networking.UnityWebRequest www = UnityWebRequest.Post(sURL, sOut);
            yield return www.Send();

            if (www.isError)
            {
                Debug.LogWarning("www error code was " + www.error + " at " + System.DateTime.Now);
            }
            else
            {
                while (!www.isDone)
                    yield return 0;
            }


            if (!www.isError)
            {
                Debug.LogWarning("response was " + www.responseCode + " at " + System.DateTime.Now);
                Debug.LogWarning(www.downloadHandler.text + " at " + System.DateTime.Now);

                // Pull out possession round/prestige level for this player
                SurrealDORRANOLogin.DORRANOUserProfileInfoResponse theResponse =
                    JsonUtility.FromJson<SurrealDORRANOLogin.DORRANOUserProfileInfoResponse>(www.downloadHandler.text);

                if (theResponse.result.ToLower() != "success")
                {
                    Debug.LogWarning("Failed to GET key " + key + " for player " + Social.Active.localUser.userName
                        + " at " + System.DateTime.Now);
                }
                else  // successful call unless value sent as zero
                {
                    // The service answers "0" for a key it has no value for. For "MallMatch" that
                    // is taken as round 0 and counts as confirmed.
                    if (theResponse.value == "0")
                    {
                        Debug.LogWarning("got value of ZERO, likely NOT FOUND for key " + key + " for player " + Social.Active.localUser.userName
                            + " at " + System.DateTime.Now);
                        // New Key - setting defaults here
                        switch (key)
                        {
                            case "MallMatch":
                                PossessionRound = 0;
                                PrestigeLevelConfirmed = true;
                                break;
                            default:
                                break;
                        }
                    }
                    else  // Got a real value as a result, not a zero sent by DORRANO-side
                    {
                        Debug.LogWarning("got value of " + theResponse.value + " for key " + key + " for player " + Social.Active.localUser.userName
                            + " at " + System.DateTime.Now);
                        switch (key)
                        {
                            case "MallMatch":
                                // Int32.Parse throws on non-numeric text, which ends the coroutine
                                // with PossessionRound unchanged. A parsed "4" sets round 4 and
                                // switches UpdateAllGifts to random gifts.
                                PossessionRound = Int32.Parse(theResponse.value);
                                // A parsed 0 or a negative number, such as "00", updates the round
                                // but leaves it unconfirmed.
                                if (PossessionRound > 0)
                                    PrestigeLevelConfirmed = true;
                                break;
                            default:
                                break;
                        }
                    }
                }
            }
        }
    }

    //------------------------------------------------------------------------
    public static IEnumerator AdvanceRound()
    {
        // Set before the first yield, so code checking the flag in the same frame already sees the
        // reset in progress.
        ResettingLevels = true;  // Flags that the round is being advanced

        // Waits one frame before building the request.
        yield return 0;

        if (DORRANOPlayer)
        {
            SurrealDORRANOLogin.DORRANOAdvanceRoundInfo ourDORRANOUserInfo =
                new SurrealDORRANOLogin.DORRANOAdvanceRoundInfo();
            ourDORRANOUserInfo.deviceID = Social.Active.localUser.userName;
            ourDORRANOUserInfo.gmt = System.DateTime.UtcNow.ToString();


            string sIn = JsonUtility.ToJson(ourDORRANOUserInfo);
            byte[] bbb = null;
            string sOut = SurrealDORRANOLogin.SendReady(sIn, out bbb);

            string sURL = "http://api.rewards-service.example/rewards/mprAdvanceRound";

            Debug.LogWarning("url was " + sURL + " at " + System.DateTime.Now);
            Debug.LogWarning("sin was " + sIn + " and sout was " + sOut + " at " + System.DateTime.Now);

            UnityEngine.Networking.UnityWebRequest www = UnityWebRequest.Post(sURL, sOut);
            yield return www.Send();

            if (www.isError)
            {
                Debug.LogWarning("www error code was " + www.error + " at " + System.DateTime.Now);
            }
            else
            {
                while (!www.isDone)
                    yield return 0;
            }


            if (!www.isError)
            {
                Debug.LogWarning("response was " + www.responseCode + " at " + System.DateTime.Now);
                Debug.LogWarning(www.downloadHandler.text + " at " + System.DateTime.Now);

                try
                {
                    // The parsed object is not used. This step only logs a reply that is not JSON.
                    SurrealDORRANOLogin.DORRANOResponse theResponse =
                        JsonUtility.FromJson<SurrealDORRANOLogin.DORRANOResponse>(www.downloadHandler.text);
                }
                catch (ArgumentException)
                {
                    Debug.LogWarning("response was not json at " + System.DateTime.Now);
                }

                Debug.LogWarning("response was " + www.downloadHandler.text + " at " + System.DateTime.Now);
                // Success is decided by a case-insensitive substring match on the raw body, not by
                // the parsed result. PossessionRound is not changed here either way.
                if (www.downloadHandler.text.ToLower().Contains("success"))
                {
                    Debug.LogWarning("resetting the levels on mp round at " + System.DateTime.Now);
                }
                else
                {
                    Debug.LogWarning("couldnt reset levels at " + System.DateTime.Now);
                }
            }
        }

        // Cleared on every path that reaches the end, including failure and non-DORRANO players.
        ResettingLevels = false;
    }

    //------------------------------------------------------------------------
    void SocialStyleLogon()
    {
        Debug.LogWarning("Starting social logon at " + System.DateTime.Now);

        // Default client configuration with no extra scopes or saved-game options.
        PlayGamesClientConfiguration config = new PlayGamesClientConfiguration.Builder()
            .Build();

        // The order matters: InitializeInstance, then Activate, which makes Play Games the
        // provider behind Social.Active that every other method here reads the user name from.
        PlayGamesPlatform.InitializeInstance(config);
        // recommended for debugging:
        PlayGamesPlatform.DebugLogEnabled = true;
        // Activate the Google Play Games platform
        PlayGamesPlatform.Activate();

        // The result arrives in AuthentiCheck, which may be called off the main thread.
        PlayGamesPlatform.Instance.Authenticate(AuthentiCheck);
    }

    /// <summary>
    /// Continues to PrintName whether or not sign-in succeeded. bSuccess is only logged.
    /// </summary>
    public void AuthentiCheck(bool bSuccess)
    {
        Debug.LogWarning("In authenticheck with success " + bSuccess + " at " +
            System.DateTime.Now);

        // Continue on the game thread
        PlayGamesHelperObject.RunOnGameThread(() => PrintName());
    }

    public void PrintName()
    {
        Debug.LogWarning("name is " + Social.localUser.userName +
            " at " + System.DateTime.Now);

        // Starts a callback chain: descriptions go to ListAchievementDescriptions, which loads the
        // player's achievements into ListMyAchievements.
        Social.LoadAchievementDescriptions(ListAchievementDescriptions);

        // A non-empty user name is the only test of a signed-in player here.
        if (Social.Active.localUser.userName != null &&
            Social.Active.localUser.userName != String.Empty)
        {
            // Sent before DetermineDORRANOStatus has necessarily run, so it relies on
            // DORRANOPlayer still being at its default of true.
            StartCoroutine(PostChatMessage(" started Mall Match"));
            GooglePlayAuthenticated = true;
        }
        else
        {
            Debug.LogWarning("Not sure if authenticated name is " + Social.Active.localUser.userName +
                " at " + System.DateTime.Now);
        }
    }

    public void ListAchievementDescriptions(IAchievementDescription[] aList)
    {
        // Only logs titles. Nothing here depends on the list's contents.
        foreach (IAchievementDescription description in aList)
        {
            Debug.LogWarning("achieven: " + description.title + " at " +
                System.DateTime.Now);
        }

        // Start looping through all of the listed achievements and alert
        // which ones we achieved
        Social.Active.LoadAchievements(ListMyAchievements);
    }

    public void RevealAchievementSuccess(bool bSuccess)
    {
        Debug.LogWarning("achievement revealed with " + bSuccess + " at " +
            System.DateTime.Now);
    }

    public void ListMyAchievements(IAchievement[] myList)
    {
        foreach (IAchievement achievement in myList)
        {
            Debug.LogWarning("I achieved " + achievement.id +
                achievement.percentCompleted + " at " + System.DateTime.Now);
            // Achievements with no progress get a 0% report, which on Play Games reveals a hidden
            // achievement without unlocking it.
            if (achievement.percentCompleted == 0.0)
            {
                Social.Active.ReportProgress(achievement.id, 0.0f, RevealAchievementSuccess);
            }
        }
    }
    //--------------------------------------------------------------------------
    public static IEnumerator PostTrophies(string sTrophies, float fSecondsToWait)
    {
        // One frame and then the caller's delay, which staggers the trophy posts UpdateAllGifts
        // starts in the same frame.
        yield return 0;
        yield return new WaitForSeconds(fSecondsToWait);

        // While a trophy posting is in progress, don't let anyone else in
        // until it is done
        while (InTrophyPosting)
            yield return 0;

        // Set in the same frame the wait ends, with no yield between, so only one waiting
        // coroutine gets through.
        InTrophyPosting = true;

        if (DORRANOPlayer)
        {
            Debug.LogWarning("DORRANO trophies requested for " + sTrophies +
                " attempt " + ++iTrophyPostingAttempt + " at " +
                System.DateTime.Now);

            SurrealDORRANOLogin.DORRANOUserTrophiesInfo ourDORRANOUserInfo =
                new SurrealDORRANOLogin.DORRANOUserTrophiesInfo();
            ourDORRANOUserInfo.trophyCodes = sTrophies;
            ourDORRANOUserInfo.gmt = System.DateTime.UtcNow.ToString();
            ourDORRANOUserInfo.deviceID = Social.Active.localUser.userName;

            string sIn = JsonUtility.ToJson(ourDORRANOUserInfo);
            byte[] bbb = null;
            string sOut = SurrealDORRANOLogin.SendReady(sIn, out bbb);

            string sURL = "http://api.rewards-service.example/rewards/awardTrophy";

            Debug.LogWarning("url was " + sURL + " at " + System.DateTime.Now);
            Debug.LogWarning("sin was " + sIn + " and sout was " + sOut + " at " + System.DateTime.Now);

            UnityEngine.Networking.UnityWebRequest www = UnityWebRequest.Post(sURL, sOut);
            yield return www.Send();

            if (www.isError)
            {
                Debug.LogWarning("www error code was " + www.error + " at " + System.DateTime.Now);
            }
            else
            {
                while (!www.isDone)
                    yield return 0;
            }


            if (!www.isError)
            {
                Debug.LogWarning("response was " + www.responseCode + " at " + System.DateTime.Now);
                Debug.LogWarning(www.downloadHandler.text + " at " + System.DateTime.Now);

                // The reply is only checked to be JSON. Success or failure does not change any
                // state, and the trophy is posted again on the next UpdateAllGifts call.
                try
                {
                    SurrealDORRANOLogin.DORRANOResponse theResponse =
                        JsonUtility.FromJson<SurrealDORRANOLogin.DORRANOResponse>(www.downloadHandler.text);
                }
                catch (ArgumentException)
                {
                    Debug.LogWarning("response was not json at " + System.DateTime.Now);
                }
            }
        }

        // Released on every path that reaches here, so the next waiting trophy post can proceed on
        // a later frame.
        InTrophyPosting = false;
    }
}
