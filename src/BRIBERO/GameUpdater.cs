using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Xml.Serialization;
using UnityEngine;
using UnityEngine.Networking;
using BRIBERO.AssetBundles;

namespace BRIBERO
{
    /// <summary>
    /// Brings content stages (named groups of bundle files) from the content server into
    /// persistentDataPath/downloadedContent, where BundleManager looks before the packaged
    /// bundles. The server mirrors the packaged layout: {BaseURI}/AssetBundles/{platform}/ holds
    /// stages.xml (the stage list DownloadStageBuilder writes) and the files at their relative
    /// paths. A file already on disk with the listed hash is not fetched again.
    /// </summary>
    public class GameUpdater : MonoBehaviour
    {
        private const string ManifestFileName = "stages.xml";
        private const string CoreStage = "Core";
        private const string ScenesBundle = "scenes";
        private const float RetryDelaySeconds = 5.0f;

        // The last stage list seen, from the server or the copy saved beside the content.
        private static List<AvailableDownloadStage> s_stages;
        // Stages whose every file has been checked in this session.
        private static HashSet<string> s_downloadedStages = new HashSet<string>();

        /// <summary>
        /// Raised with a message whenever a download fails.
        /// </summary>
        public event Action<string> OnDownloadError;

        /// <summary>
        /// Asked after a failure: while any handler answers true, the download waits, then tries
        /// again. With no handler, a request that does not auto-resume gives up.
        /// </summary>
        public event Func<bool> IsDownloadStillBlocked;

        /// <summary>
        /// Raised with DownloadInfo whenever its byte counts or current file change.
        /// </summary>
        public event Action<DownloadInformation> OnDownloadInformationUpdated;

        /// <summary>
        /// Null until the first download has read the stage list.
        /// </summary>
        public DownloadInformation DownloadInfo { get; private set; }

        /// <summary>
        /// The bundles of the Core stage other than the scenes bundle, which is loaded on its own.
        /// </summary>
        public static string[] CoreAssetBundles
        {
            get { return StageBundles(KnownStages().Find(x => x.Name == CoreStage)).Where(x => x != ScenesBundle).ToArray(); }
        }

        private static string ContentPath
        {
            get { return Path.Combine(Application.persistentDataPath, "downloadedContent"); }
        }

        /// <summary>
        /// Bundles of the listed stages that have not been downloaded and checked in this session.
        /// </summary>
        public static string[] GetDisallowedBundles()
        {
            return KnownStages()
                .Where(x => !s_downloadedStages.Contains(x.Name))
                .SelectMany(x => StageBundles(x))
                .Distinct()
                .ToArray();
        }

        /// <summary>
        /// MD5 of the file's bytes as lowercase hex, the form an HTTP ETag of the file takes.
        /// </summary>
        public static string HashFile(string path)
        {
            using (FileStream stream = File.OpenRead(path))
            {
                return Convert.ToHexStringLower(MD5.HashData(stream));
            }
        }

        /// <summary>
        /// Run as a coroutine. Fetches the stage list, then every file of the requested stages.
        /// A requested stage the list does not name has nothing to fetch. On return
        /// request.Succeeded tells whether all were fetched, and request.Error holds the last
        /// failure.
        /// </summary>
        public IEnumerator DownloadStages(DownloadStagesRequest request)
        {
            request.Succeeded = false;
            request.Error = null;

            Wrapper<string> error = new Wrapper<string>();
            Wrapper<bool> retry = new Wrapper<bool>();
            string baseUrl = ContentURL();

            Wrapper<List<AvailableDownloadStage>> stages = new Wrapper<List<AvailableDownloadStage>>();
            while (true)
            {
                yield return FetchStageList(baseUrl, stages, error);
                if (stages.Value != null)
                {
                    break;
                }

                yield return HandleFailure(request, error.Value, retry);
                if (!retry.Value)
                {
                    yield break;
                }
            }

            List<AvailableDownloadStage> requested = new List<AvailableDownloadStage>();
            foreach (string name in request.Stages)
            {
                AvailableDownloadStage stage = stages.Value.Find(x => x.Name == name);
                requested.Add(stage ?? new AvailableDownloadStage { Name = name, Files = new List<AvailableFile>() });
            }

            DownloadInfo = new DownloadInformation { Stages = new Dictionary<string, StageInformation>() };
            foreach (AvailableDownloadStage stage in requested)
            {
                StageInformation stageInfo = new StageInformation { Files = new Dictionary<string, FileInformation>() };
                foreach (AvailableFile file in stage.Files)
                {
                    stageInfo.Files[file.Path] = new FileInformation { BytesTotal = file.Size };
                }
                DownloadInfo.Stages[stage.Name] = stageInfo;
            }
            RaiseInformationUpdated();

            foreach (AvailableDownloadStage stage in requested)
            {
                DownloadInfo.CurrentDownloadingStage = stage.Name;

                foreach (AvailableFile file in stage.Files)
                {
                    FileInformation fileInfo = DownloadInfo.Stages[stage.Name].Files[file.Path];
                    string destination = Path.Combine(ContentPath, file.Path);

                    DownloadInfo.CurrentDownloadingFile = file.Path;
                    RaiseInformationUpdated();

                    if (File.Exists(destination) && HashMatches(HashFile(destination), file.Hash))
                    {
                        fileInfo.BytesReceived = file.Size;
                        RaiseInformationUpdated();
                        continue;
                    }

                    while (true)
                    {
                        DownloadFileRequest fileRequest = new DownloadFileRequest
                        {
                            Path = file.Path,
                            Destination = destination,
                            Hash = file.Hash,
                            DownloadProgressCallback = bytes =>
                            {
                                fileInfo.BytesReceived = bytes;
                                RaiseInformationUpdated();
                            }
                        };

                        yield return DownloadFile(baseUrl, fileRequest, error);
                        if (fileRequest.Succeeded)
                        {
                            fileInfo.BytesReceived = fileRequest.DownloadedFile.FileSize;
                            RaiseInformationUpdated();
                            break;
                        }

                        fileInfo.BytesReceived = 0;
                        yield return HandleFailure(request, error.Value, retry);
                        if (!retry.Value)
                        {
                            yield break;
                        }
                    }
                }

                s_downloadedStages.Add(stage.Name);
            }

            DownloadInfo.CurrentDownloadingStage = null;
            DownloadInfo.CurrentDownloadingFile = null;
            RaiseInformationUpdated();

            request.Error = null;
            request.Succeeded = true;
        }

        /// <summary>
        /// The content folder of the game server the client talks to, or null when there is none.
        /// </summary>
        private static string ContentURL()
        {
            GalvodorApiAdapter adapter = GalvodorApiAdapter.Instance;
            if (adapter == null || string.IsNullOrEmpty(adapter.BaseURI))
            {
                return null;
            }

            return adapter.BaseURI.TrimEnd('/') + "/AssetBundles/" + Utility.GetPlatformName();
        }

        /// <summary>
        /// On success sets stages.Value and keeps a copy beside the downloaded content.
        /// </summary>
        private IEnumerator FetchStageList(string baseUrl, Wrapper<List<AvailableDownloadStage>> stages, Wrapper<string> error)
        {
            stages.Value = null;
            if (baseUrl == null)
            {
                error.Value = "No content server address is set";
                yield break;
            }

            Wrapper<byte[]> data = new Wrapper<byte[]>();
            yield return Fetch(baseUrl + "/" + ManifestFileName, data, null, error, null);
            if (data.Value == null)
            {
                yield break;
            }

            try
            {
                XmlSerializer serializer = new XmlSerializer(typeof(List<AvailableDownloadStage>));
                using (MemoryStream stream = new MemoryStream(data.Value))
                {
                    stages.Value = (List<AvailableDownloadStage>)serializer.Deserialize(stream);
                }

                foreach (AvailableDownloadStage stage in stages.Value)
                {
                    if (stage.Files == null)
                    {
                        stage.Files = new List<AvailableFile>();
                    }
                }

                Directory.CreateDirectory(ContentPath);
                File.WriteAllBytes(Path.Combine(ContentPath, ManifestFileName), data.Value);
                s_stages = stages.Value;
            }
            catch (Exception e)
            {
                stages.Value = null;
                error.Value = "Bad stage list: " + e.Message;
            }
        }

        /// <summary>
        /// Fetches one file to a temporary name, checks its hash and only then puts it in place.
        /// </summary>
        private IEnumerator DownloadFile(string baseUrl, DownloadFileRequest request, Wrapper<string> error)
        {
            request.Succeeded = false;

            Wrapper<byte[]> data = new Wrapper<byte[]>();
            Wrapper<UnityWebRequest> response = new Wrapper<UnityWebRequest>();
            yield return Fetch(baseUrl + "/" + request.Path.Replace('\\', '/'), data, response, error, request.DownloadProgressCallback);
            if (data.Value == null)
            {
                yield break;
            }

            try
            {
                string directory = Path.GetDirectoryName(request.Destination);
                if (!string.IsNullOrEmpty(directory))
                {
                    Directory.CreateDirectory(directory);
                }

                string partPath = request.Destination + ".part";
                File.WriteAllBytes(partPath, data.Value);

                string hash = HashFile(partPath);
                if (!HashMatches(hash, request.Hash))
                {
                    File.Delete(partPath);
                    error.Value = "Corrupt download of " + request.Path + " (hash " + hash + ", expected " + request.Hash + ")";
                    yield break;
                }

                File.Move(partPath, request.Destination, true);

                DateTime lastModified;
                if (!DateTime.TryParse(response.Value.GetResponseHeader("Last-Modified"), CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal, out lastModified))
                {
                    lastModified = DateTime.UtcNow;
                }

                request.DownloadedFile = new DownloadedFile
                {
                    Path = request.Path,
                    Hash = hash,
                    ETag = response.Value.GetResponseHeader("ETag"),
                    LastModified = lastModified,
                    FileSize = data.Value.LongLength
                };
                request.Succeeded = true;
            }
            catch (Exception e)
            {
                error.Value = "Cannot save " + request.Path + ": " + e.Message;
            }
            finally
            {
                response.Value.Dispose();
            }
        }

        /// <summary>
        /// GETs url. On success data.Value holds the body, and response.Value, when asked for, the
        /// finished request for the caller to dispose; otherwise data.Value is null and
        /// error.Value says why.
        /// </summary>
        private IEnumerator Fetch(string url, Wrapper<byte[]> data, Wrapper<UnityWebRequest> response, Wrapper<string> error, Action<long> progress)
        {
            data.Value = null;

            UnityWebRequest webRequest = UnityWebRequest.Get(url);
            webRequest.Send();

            while (!webRequest.isDone)
            {
                if (progress != null)
                {
                    progress((long)webRequest.downloadedBytes);
                }
                yield return null;
            }

            if (webRequest.isError)
            {
                error.Value = "Download of " + url + " failed: " + webRequest.error;
            }
            else if (webRequest.responseCode >= 400)
            {
                error.Value = "Download of " + url + " failed: HTTP " + webRequest.responseCode;
            }
            else
            {
                data.Value = webRequest.downloadHandler.data ?? new byte[0];
                if (response != null)
                {
                    response.Value = webRequest;
                    yield break;
                }
            }

            webRequest.Dispose();
        }

        /// <summary>
        /// Reports the failure and decides whether to try again: after any blocking handler lets
        /// go, or after a pause when the request auto-resumes.
        /// </summary>
        private IEnumerator HandleFailure(DownloadStagesRequest request, string error, Wrapper<bool> retry)
        {
            request.Error = error;
            Debug.LogError("GameUpdater: " + error);

            if (OnDownloadError != null)
            {
                OnDownloadError(error);
            }

            bool hasBlocker = IsDownloadStillBlocked != null;
            // One frame at least, so the error handlers can show whatever blocks.
            yield return null;
            while (IsBlocked())
            {
                yield return null;
            }

            if (request.AutoResumeOnFailure)
            {
                yield return new WaitForSecondsRealtime(RetryDelaySeconds);
            }

            retry.Value = hasBlocker || request.AutoResumeOnFailure;
        }

        private bool IsBlocked()
        {
            if (IsDownloadStillBlocked == null)
            {
                return false;
            }

            foreach (Func<bool> handler in IsDownloadStillBlocked.GetInvocationList())
            {
                if (handler())
                {
                    return true;
                }
            }

            return false;
        }

        private void RaiseInformationUpdated()
        {
            if (OnDownloadInformationUpdated != null)
            {
                OnDownloadInformationUpdated(DownloadInfo);
            }
        }

        private static bool HashMatches(string hash, string expected)
        {
            return string.Equals(hash, expected, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Bundle names of a stage: its file paths with forward slashes, leaving out the
        /// .manifest files the bundle build writes beside each bundle.
        /// </summary>
        private static IEnumerable<string> StageBundles(AvailableDownloadStage stage)
        {
            if (stage == null || stage.Files == null)
            {
                return Enumerable.Empty<string>();
            }

            return stage.Files
                .Select(x => x.Path.Replace('\\', '/'))
                .Where(x => !x.EndsWith(".manifest", StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// The stage list of this session, else the copy saved last time, else the one packaged
        /// with the game; empty when none can be read.
        /// </summary>
        private static List<AvailableDownloadStage> KnownStages()
        {
            if (s_stages != null)
            {
                return s_stages;
            }

            string[] candidates =
            {
                Path.Combine(ContentPath, ManifestFileName),
                Application.streamingAssetsPath + "/AssetBundles/" + Utility.GetPlatformName() + "/" + ManifestFileName
            };

            foreach (string path in candidates)
            {
                if (Utility.IsFileInsideAndroidPak(path) || !File.Exists(path))
                {
                    continue;
                }

                try
                {
                    XmlSerializer serializer = new XmlSerializer(typeof(List<AvailableDownloadStage>));
                    using (FileStream stream = File.OpenRead(path))
                    {
                        s_stages = (List<AvailableDownloadStage>)serializer.Deserialize(stream);
                    }
                    s_stages.ForEach(x => x.Files = x.Files ?? new List<AvailableFile>());
                    return s_stages;
                }
                catch (Exception e)
                {
                    Debug.LogError("GameUpdater: cannot read " + path + ": " + e.Message);
                }
            }

            return new List<AvailableDownloadStage>();
        }
    }
}
