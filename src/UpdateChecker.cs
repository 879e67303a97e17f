/*
 * Checks a JSON manifest for a newer game version and, when one exists, offers to download and run
 * its installer. Boot creates one persistent instance after the first scene loads, except in batch
 * mode and in the Editor without ForceInEditor, and starts CheckRoutine, which fills latest.
 * IsBehind compares latest with Application.version. The dialog is built once and reused: it
 * appears once at startup and again whenever InterceptJoin finds the build behind. UPDATE NOW runs
 * InstallRoutine, which downloads to the temp folder, checks the SHA-256 when one is given, starts
 * the installer and quits, while Fail restores the dialog after a failed step.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Security.Cryptography;
using System.Threading.Tasks;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;
using Path = System.IO.Path;

namespace WWFlyers
{
    /// <summary>
    /// Update gate for the public game. On boot it reads a tiny manifest
    /// (latest.json); if a newer version is out, a dialog explains and offers
    /// to download and install it right here, so no one ever lands in an old
    /// build and races the server.
    /// Offline is fine: if the manifest cannot be reached, the game just runs.
    /// </summary>
    public class UpdateChecker : MonoBehaviour
    {
        const string ManifestUrl = "https://downloads.example/wwflyers/latest.json";
        const string PageUrl = "https://downloads.example/wwflyers/";

        /// <summary>Manifest shape.</summary>
        [Serializable]
        class Manifest
        {
            public string version;
            public string url;
            /// <summary>
            /// Hex digest in either case. An empty value skips verification.
            /// </summary>
            public string sha256;
            public string notes;
            /// <summary>
            /// Expected size in bytes, used only for the MB total in the progress text. A value of
            /// 0 hides the total.
            /// </summary>
            public long size;
        }

        /// <summary>Dev/debug: let the Editor run the real updater.</summary>
        public static bool ForceInEditor;

        /// <summary>Dev/debug: verify the download but never run the installer or
        /// quit, so the whole flow can be tested without touching the install.</summary>
        public static bool DryRun;

        /// <summary>
        /// Set by Boot or StartForTest. While it is null, UpdateAvailable and InterceptJoin return
        /// false.
        /// </summary>
        static UpdateChecker instance;
        Manifest latest;
        bool checking;
        bool shownAtStartup;
        /// <summary>
        /// Stays set for the whole install. It blocks a second InstallRoutine and stops ShowDialog
        /// from resetting the dialog mid-download.
        /// </summary>
        bool installing;
        /// <summary>
        /// A value of -999 lets the first check pass the 20 second throttle in CheckRoutine at
        /// once.
        /// </summary>
        float lastCheckAt = -999f;

        // Dialog.
        GameObject dialog;
        TextMeshProUGUI body, status, laterLabel;
        Button updateBtn, laterBtn;
        /// <summary>
        /// Action held by the LATER button. It is cleared before it is invoked, so it runs at most
        /// once per dialog.
        /// </summary>
        Action onLater;

        /// <summary>True once a newer build has been found.</summary>
        public static bool UpdateAvailable => instance != null && instance.IsBehind();

        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.AfterSceneLoad)]
        static void Boot()
        {
            if (instance != null) return;
            if ((Application.isEditor && !ForceInEditor) || Application.isBatchMode)
                return;
            var go = new GameObject("UpdateChecker");
            DontDestroyOnLoad(go);
            instance = go.AddComponent<UpdateChecker>();
            instance.StartCoroutine(instance.CheckRoutine(showAtStartup: true));
        }

        /// <summary>Test hook: force a re-check (optionally faking the manifest
        /// version) and show the dialog.</summary>
        public static void StartForTest(string fakeVersion = null)
        {
            ForceInEditor = true;
            if (instance == null) { var go = new GameObject("UpdateChecker"); instance = go.AddComponent<UpdateChecker>(); }
            // With a fake version, the manifest is filled in locally and the dialog is shown at
            // once. Otherwise a real check runs, and it shows the dialog only if the build is
            // behind and the startup dialog has not been shown yet.
            if (fakeVersion != null)
                instance.latest = new Manifest { version = fakeVersion, url = ManifestUrl.Replace("latest.json", "WWFlyers-Setup.exe"), notes = "Test notes." };
            else
                instance.StartCoroutine(instance.CheckRoutine(showAtStartup: true));
            if (fakeVersion != null) instance.ShowDialog(null, "LATER");
        }

        /// <summary>Called by the join path: if a newer build is out, the dialog
        /// appears and 'proceed' is held until the player presses JOIN ANYWAY.</summary>
        public static bool InterceptJoin(Action proceed)
        {
            // A false return tells the caller to join now. A true return means the join has been
            // handed to the dialog.
            if (instance == null) return false;
            if (!instance.IsBehind())
            {
                // Nothing interesting yet; opportunistically refresh in the background.
                if (instance.latest == null && !instance.checking)
                    instance.StartCoroutine(instance.CheckRoutine(showAtStartup: false));
                return false;
            }
            instance.ShowDialog(proceed, "JOIN ANYWAY");
            return true;
        }

        bool IsBehind()
        {
            // A missing version or url means there is nothing to install. Version compares
            // component by component, so 1.2.10 is newer than 1.2.9. A single-component or
            // non-numeric string fails to parse and counts as not behind.
            if (latest == null || string.IsNullOrEmpty(latest.version) || string.IsNullOrEmpty(latest.url)) return false;
            Version remote, mine;
            return Version.TryParse(latest.version, out remote) && Version.TryParse(Application.version, out mine) && remote > mine;
        }

        IEnumerator CheckRoutine(bool showAtStartup)
        {
            if (checking) yield break;
            // A second check within 20 real seconds of the last one exits without fetching.
            if (Time.realtimeSinceStartup - lastCheckAt < 20f) yield break;
            checking = true;
            lastCheckAt = Time.realtimeSinceStartup;
            // The tick count makes each request URL unique, and together with the no-cache header
            // this keeps caches from serving an old manifest.
            using (var req = UnityWebRequest.Get(ManifestUrl + "?t=" + DateTime.UtcNow.Ticks))
            {
                // On a timeout or any other failure, latest keeps its previous value, so offline
                // play goes on with no dialog.
                req.timeout = 8;
                req.SetRequestHeader("Cache-Control", "no-cache");
                yield return req.SendWebRequest();
                if (req.result == UnityWebRequest.Result.Success)
                {
                    // Malformed JSON throws and is only logged. Missing fields come back as null
                    // or 0, and IsBehind treats a null version or url as not behind.
                    try { latest = JsonUtility.FromJson<Manifest>(req.downloadHandler.text); }
                    catch (Exception e) { Debug.LogWarning("[Update] bad manifest: " + e.Message); }
                }
                else Debug.Log("[Update] check skipped: " + req.error);
            }
            // Cleared before the dialog step, so a later call can start a new check.
            checking = false;
            if (IsBehind())
            {
                Debug.Log("[Update] " + Application.version + " -> " + latest.version + " available");
                // Only the startup call can show the dialog, and only once per run. Background
                // checks just refresh latest.
                if (showAtStartup && !shownAtStartup)
                {
                    shownAtStartup = true;
                    ShowDialog(null, "LATER");
                }
            }
        }

        void ShowDialog(Action later, string laterText)
        {
            if (installing) return;
            onLater = later;
            if (dialog == null) BuildDialog();
            laterLabel.text = laterText;
            string notes = string.IsNullOrEmpty(latest.notes) ? "" : "\n<size=24><color=#C8A04A>" + latest.notes + "</color></size>";
            body.text = "<size=44><b>A NEWER VERSION IS OUT</b></size>\n\n" +
                        "you have  v" + Application.version + "\n" +
                        "latest    v" + latest.version + notes + "\n\n" +
                        "<size=22>Servers run the latest build; an old one may not be able to join.</size>";
            status.text = "";
            status.color = new Color(0.65f, 0.9f, 0.65f);
            updateBtn.interactable = true;
            laterBtn.interactable = true;
            dialog.SetActive(true);
        }

        void BuildDialog()
        {
            // The canvas is a child of this object, so it lives as long as the checker does.
            var cv = WWTheme.MakeCanvas("UpdateDialog", 100);
            cv.transform.SetParent(transform, false);
            dialog = cv.gameObject;
            WWTheme.Img(cv.transform, "Dim", new Color(0, 0, 0, 0.7f));
            var panel = WWTheme.Box(cv.transform, "Frame", new Vector2(0.5f, 0.5f), Vector2.zero, new Vector2(860, 560));
            WWTheme.Backing(panel, WWTheme.Brass);
            var inner = WWTheme.Rect(panel, "Inner", Vector2.zero, Vector2.one, new Vector2(5, 5), new Vector2(-5, -5));
            WWTheme.Backing(inner, new Color(0.11f, 0.09f, 0.06f, 0.98f));
            body = WWTheme.Label(WWTheme.Rect(inner, "Body", new Vector2(0, 0.3f), Vector2.one, new Vector2(30, 0), new Vector2(-30, -26)),
                "", 30f, WWTheme.Parchment);
            status = WWTheme.Label(WWTheme.Rect(inner, "Status", new Vector2(0, 0.2f), new Vector2(1, 0.3f), new Vector2(30, 0), new Vector2(-30, 0)),
                "", 26f, new Color(0.65f, 0.9f, 0.65f));
            var upRect = WWTheme.Box(inner, "UpdateNow", new Vector2(0.5f, 0), new Vector2(-200, 50), new Vector2(360, 80));
            updateBtn = WWTheme.MakeButton(upRect, "UPDATE NOW", 38f, () => StartCoroutine(InstallRoutine()), new Color(0.82f, 0.7f, 0.3f));
            var laterRect = WWTheme.Box(inner, "Later", new Vector2(0.5f, 0), new Vector2(200, 50), new Vector2(360, 80));
            // Hides the dialog, then runs the held action: the pending join for JOIN ANYWAY, or
            // nothing at startup.
            laterBtn = WWTheme.MakeButton(laterRect, "LATER", 36f, () =>
            {
                dialog.SetActive(false);
                var act = onLater; onLater = null;
                act?.Invoke();
            });
            // Keeps the button's child named Text so ShowDialog can relabel the same button LATER
            // or JOIN ANYWAY.
            laterLabel = laterBtn.transform.Find("Text").GetComponent<TextMeshProUGUI>();
        }

        IEnumerator InstallRoutine()
        {
            if (installing) yield break;
            // Outside the Windows player, the download page is opened in the browser instead.
            // DryRun lets the full flow run on any platform.
            if (Application.platform != RuntimePlatform.WindowsPlayer && !DryRun)
            {
                Application.OpenURL(PageUrl);
                yield break;
            }
            installing = true;
            updateBtn.interactable = false;
            laterBtn.interactable = false;
            // The file name carries the version. An older copy at that path is deleted first, and
            // a failed delete is ignored.
            string dest = Path.Combine(Path.GetTempPath(), "WWFlyers-Setup-" + latest.version + ".exe");
            try { if (File.Exists(dest)) File.Delete(dest); } catch { }

            using (var req = new UnityWebRequest(latest.url, UnityWebRequest.kHttpVerbGET))
            {
                // Writes straight to disk and removes the partial file if the request is aborted.
                req.downloadHandler = new DownloadHandlerFile(dest) { removeFileOnAbort = true };
                var op = req.SendWebRequest();
                while (!op.isDone)
                {
                    // Sizes are divided by 1048576. A size of 52428800 bytes reads as / 50, so
                    // 26214400 bytes at 50% shows 25 / 50 MB.
                    string sz = latest.size > 0 ? " / " + (latest.size / 1048576f).ToString("0") : "";
                    status.text = "Downloading...  " + (req.downloadProgress * 100f).ToString("0") + "%   (" +
                                  (req.downloadedBytes / 1048576f).ToString("0") + sz + " MB)";
                    yield return null;
                }
                if (req.result != UnityWebRequest.Result.Success)
                {
                    Fail("Download failed (" + req.error + "). Try again, or LATER.");
                    yield break;
                }
            }

            if (!string.IsNullOrEmpty(latest.sha256))
            {
                status.text = "Checking download...";
                // Hashing runs on a worker thread so frames keep drawing, and the coroutine polls
                // the task each frame. BitConverter gives dash-separated uppercase hex, which is
                // stripped and lowercased to match the trimmed, lowercased manifest digest.
                var hash = Task.Run(() =>
                {
                    using (var sha = SHA256.Create())
                    using (var fs = File.OpenRead(dest))
                        return BitConverter.ToString(sha.ComputeHash(fs)).Replace("-", "").ToLowerInvariant();
                });
                while (!hash.IsCompleted) yield return null;
                // IsFaulted is checked first, so Result is never read from a task that threw, for
                // example when the file cannot be opened.
                if (hash.IsFaulted || hash.Result != latest.sha256.Trim().ToLowerInvariant())
                {
                    try { File.Delete(dest); } catch { }
                    Fail("The download was damaged. Try again.");
                    yield break;
                }
            }

            // A dry run stops here with the verified file left in place and only LATER re-enabled.
            if (DryRun)
            {
                status.text = "Dry run OK: downloaded and verified (" + dest + ")";
                installing = false;
                laterBtn.interactable = true;
                yield break;
            }

            status.text = "Installing - the game will restart by itself...";
            // Gives the status text time to be drawn before the installer launches.
            yield return new WaitForSeconds(0.5f);
            try
            {
                // Shell execute starts the downloaded file with the switches shown. After a
                // further half second the game quits.
                Process.Start(new ProcessStartInfo(dest,
                    "/SILENT /CLOSEAPPLICATIONS /NORESTART /SUPPRESSMSGBOXES") { UseShellExecute = true });
            }
            catch (Exception e)
            {
                Fail("Could not start the installer (" + e.Message + ").");
                yield break;
            }
            yield return new WaitForSeconds(0.5f);
            Application.Quit();
        }

        /// <summary>
        /// Leaves the dialog open with the error in red and both buttons enabled, so UPDATE NOW
        /// retries the whole download.
        /// </summary>
        void Fail(string message)
        {
            installing = false;
            status.text = message;
            status.color = new Color(1f, 0.45f, 0.35f);
            updateBtn.interactable = true;
            laterBtn.interactable = true;
        }
    }
}
