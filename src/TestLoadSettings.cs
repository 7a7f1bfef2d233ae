/*
 * Loads per-video display settings from settings.json in the persistent data folder, then resolves
 * download links for urlOrId and logs the 360p MP4 address. Start reads the settings first,
 * installs a process-wide certificate check, and only then makes network calls through
 * DownloadUrlResolver. LoadSettings keeps the parsed list in JSONdb and the matching entry in vs.
 * OnDisable writes JSONdb back to the same file, first appending a new entry when vs is still
 * null.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using YoutubeExtractor;

public class TestLoadSettings : MonoBehaviour {
    #region Video Settings
    
    /// <summary>
    /// Marked serializable so JsonUtility can read and write its public fields.
    /// </summary>
    [System.Serializable]
    public class VideoSettings
    {
        public string filename;
        public float fov;
        public float eyeDistance;
        public float verticalDistance;
        public float lensDistortion;
        public int seekPosition;

        public float brightness;
        public float saturation;
        public float contrast;

        public int scale;
        public bool invertScale;

        public VideoSettings()
        {
        }
    }

    [System.Serializable]
    public class VideoSettingsDB
    {
        /// <summary>
        /// JsonUtility cannot parse a bare top-level list, so the entries sit inside this named
        /// field.
        /// </summary>
        public List<VideoSettings> videoSettingsDB;

        public VideoSettingsDB()
        {
        }
    }

    public string urlOrId;

    public VideoSettingsDB JSONdb;
    private VideoSettings vs;

    #endregion

    // Use this for initialization
    void Start () {
        LoadSettings();

        // This is set before GetDownloadUrls so the requests it makes go through this check, and
        // the handler applies globally through ServicePointManager.
        ServicePointManager.ServerCertificateValidationCallback = new RemoteCertificateValidationCallback(MyRemoteCertificateValidationCallback);


        IEnumerable<VideoInfo> videos = DownloadUrlResolver.GetDownloadUrls(urlOrId, false);

        foreach (var v in videos.ToList())
        {
            Debug.Log("res " + v.Resolution);
            Debug.Log("url " + v.DownloadUrl);
        }

        // First throws if no MP4 at resolution 360 exists, which ends Start before any decryption.
        VideoInfo video = videos.First(info =>
            info.VideoType == VideoType.Mp4 && info.Resolution == 360);

        if (video.RequiresDecryption)
        {
            DownloadUrlResolver.DecryptDownloadUrl(video);
        }
        Debug.Log("The mp4 is: " + video.DownloadUrl);
    }

    /// <summary>
    /// Returns true when there are no policy errors. A name mismatch or a missing certificate fails
    /// at once, as does an empty chain status. Otherwise each status other than
    /// RevocationStatusUnknown triggers a rebuild with online revocation checks over the whole
    /// chain, waiting up to one minute, and any failed rebuild makes the result false.
    /// </summary>
    public bool MyRemoteCertificateValidationCallback(System.Object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
    {
        bool isOk = true;
        // If there are errors in the certificate chain, look at each error to determine the cause.
        if (sslPolicyErrors != SslPolicyErrors.None) {
                if ((sslPolicyErrors & (SslPolicyErrors.RemoteCertificateNameMismatch | SslPolicyErrors.RemoteCertificateNotAvailable)) != 0) {
                        return false;
                }
                if (chain == null || chain.ChainStatus == null || chain.ChainStatus.Length == 0) {
                        return false;
                }
                for (int i=0; i<chain.ChainStatus.Length; i++) {
                        if (chain.ChainStatus[i].Status != X509ChainStatusFlags.RevocationStatusUnknown) {
                                chain.ChainPolicy.RevocationFlag = X509RevocationFlag.EntireChain;
                                chain.ChainPolicy.RevocationMode = X509RevocationMode.Online;
                                chain.ChainPolicy.UrlRetrievalTimeout = new System.TimeSpan (0, 1, 0);
                                chain.ChainPolicy.VerificationFlags = X509VerificationFlags.NoFlag;
                                bool chainIsValid = chain.Build ((X509Certificate2)certificate);
                                if (!chainIsValid) {
                                        isOk = false;
                                }
                        }
                }
        }
        return isOk;
    }

    #region Load & Save Settings with a JSON file

    private void LoadSettings()
    {
        try
        {
            string JSONtext = File.ReadAllText(Application.persistentDataPath + "/settings.json");
            JSONdb = JsonUtility.FromJson<VideoSettingsDB>(JSONtext);
            // If the JSON parses but holds no entry named "null3", vs stays null and OnDisable
            // later appends a new entry.
            if (
        JSONdb.videoSettingsDB.Find(delegate (VideoSettings videoSettings) { return videoSettings.filename == "null3"; }) != null)
            {
                //read the settings from the IO
                vs = JSONdb.videoSettingsDB.Find(delegate (VideoSettings videoSettings) { return videoSettings.filename == "null3"; });
            }

        }
        catch
        {
            // Runs when the file is missing or unreadable, or when parsing leaves the list null.
            // It writes a one-entry default file and keeps that list in JSONdb so OnDisable has a
            // list to append to.
            vs = new VideoSettings();
            vs.filename = "null";
            vs.fov = 80;
            vs.eyeDistance = 0;
            vs.verticalDistance = 0;
            vs.lensDistortion = 0;
            vs.seekPosition = 0;

            vs.brightness = 50;
            vs.saturation = 25;
            vs.contrast = 25;

            vs.scale = 0;
            vs.invertScale = false;

            VideoSettingsDB videoSettingsDB = new VideoSettingsDB();
            videoSettingsDB.videoSettingsDB = new List<VideoSettings>();
            videoSettingsDB.videoSettingsDB.Add(vs);
            JSONdb = videoSettingsDB;
            string JSONstring = JsonUtility.ToJson(videoSettingsDB);
            File.WriteAllText(Application.persistentDataPath + "/settings.json", JSONstring);
        }
    }

    void OnDisable()
    {
        // vs is null only when LoadSettings read the file but found no "null3" entry.
        if (vs == null)
        {
            //create a new db entry
            vs = new VideoSettings();
            vs.filename = "ppp";
            vs.fov = 223;

            //save 
            JSONdb.videoSettingsDB.Add(vs);
            // The whole file is rewritten, so earlier entries survive only because JSONdb still
            // holds them.
            string JSONstring = JsonUtility.ToJson(JSONdb);
            File.WriteAllText(Application.persistentDataPath + "/settings.json", JSONstring);
        }
        else
        {
            //save
            string JSONstring = JsonUtility.ToJson(JSONdb);
            File.WriteAllText(Application.persistentDataPath + "/settings.json", JSONstring);
        }
    }
    #endregion

}
