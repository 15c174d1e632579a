/*
 * Data classes describing downloadable files grouped into named stages, downloaded files, download
 * requests and progress, plus a builder that scans files on disk into stages and writes them out
 * as XML. The builder works in order: SetStage picks or creates a stage and makes it current.
 * AddFile or AddFiles then records each file's relative path, hash and size in that stage, and
 * Save serializes the whole stage list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;

namespace BRIBERO
{
    public class AvailableFile
    {
        public string Path
        {
            get;
            set;
        }
        public string Hash
        {
            get;
            set;
        }
        public long Size
        {
            get;
            set;
        }
    }

    public class AvailableDownloadStage
    {
        public string Name
        {
            get;
            set;
        }
        public List<AvailableFile> Files
        {
            get;
            set;
        }
    }

    public class DownloadedFile
    {
        public string Path
        {
            get;
            set;
        }
        public string Hash
        {
            get;
            set;
        }
        public string ETag
        {
            get;
            set;
        }
        public DateTime LastModified
        {
            get;
            set;
        }
        public long FileSize
        {
            get;
            set;
        }
    }

    public class DownloadFileRequest
    {
        public Action<long> DownloadProgressCallback
        {
            get;
            set;
        }
        public string Path
        {
            get;
            set;
        }
        public string Destination
        {
            get;
            set;
        }
        public string Hash
        {
            get;
            set;
        }
        public bool Succeeded
        {
            get;
            set;
        }
        public DownloadedFile DownloadedFile
        {
            get;
            set;
        }
    }

    public class DownloadStagesRequest
    {
        public IEnumerable<string> Stages
        {
            get;
            set;
        }
        public bool AutoResumeOnFailure
        {
            get;
            set;
        }
        public bool Succeeded
        {
            get;
            set;
        }
        public string Error
        {
            get;
            set;
        }
    }

    public class Wrapper<T>
    {
        public T Value
        {
            get;
            set;
        }
    }

    public class DownloadStageBuilder
    {
        public DownloadStageBuilder()
        {
            // Starts empty so that SetStage and Save work on a fresh builder.
            Stages = new List<AvailableDownloadStage>();
        }
        public List<AvailableDownloadStage> Stages
        {
            get;
            set;
        }
        public AvailableDownloadStage CurrentStage
        {
            get;
            set;
        }
        public void Save(string filePath)
        {
            using (var fs = new FileStream(filePath, FileMode.Create))
            {
                Save(fs);
            }
        }
        public void Save(Stream stream)
        {
            // Only the stage list is written, in list order; CurrentStage is not part of the
            // output.
            var serializer = new XmlSerializer(typeof(List<AvailableDownloadStage>));
            serializer.Serialize(stream, Stages);
        }
        public AvailableDownloadStage SetStage(string name)
        {
            // Stages are matched by exact name, so calling SetStage again with a known name
            // reselects that stage rather than adding a duplicate.
            var stage = Stages.Find(x => x.Name == name);
            if (stage == null)
            {
                stage = new AvailableDownloadStage
                {
                    Name = name,
                    Files = new List<AvailableFile>()
                };
                Stages.Add(stage);
            }
            CurrentStage = stage;
            return stage;
        }
        /// <summary>
        /// Adds a file to the current stage
        /// </summary>
        /// <param name="realPath">The real path of the file on the disk (could be an absolute path).</param>
        /// <param name="relativePath">The relative path from a base path (used to deploy the file to the right directory when updating).</param>
        public void AddFile(string realPath, string relativePath)
        {
            // A missing file is skipped silently, leaving the stage unchanged.
            if (!File.Exists(realPath))
            {
                return;
            }
            // SetStage must be called before this, as CurrentStage is used directly.
            var file = CurrentStage.Files
                .Find(x => x.Path == relativePath);
            // A relative path already in the stage is updated in place, so re-adding a file
            // refreshes its hash and size instead of listing it twice.
            if (file == null)
            {
                file = new AvailableFile
                {
                    Path = relativePath
                };
                CurrentStage.Files.Add(file);
            }
            // The hash comes from GameUpdater.HashFile and the size from the file's length in
            // bytes.
            file.Hash = GameUpdater.HashFile(realPath);
            var info = new FileInfo(realPath);
            file.Size = info.Length;
        }
        /// <summary>
        /// Adds all the files that match the given regular expression to the current stage.
        /// </summary>
        /// <param name="basePath">The basePath of the different iterations to build the relative path of each file.</param>
        /// <param name="pattern">The expression to test each directory against.</param>
        public void AddFiles(string basePath, System.Text.RegularExpressions.Regex pattern)
        {
            // An empty prefix makes top-level files keep just their file name, since Path.Combine
            // with an empty first part returns the second.
            AddFiles(basePath, string.Empty, pattern);
        }

        private void AddFiles(string dir, string prepend, System.Text.RegularExpressions.Regex pattern)
        {
            // Subdirectories are walked depth-first before this directory's own files, with the
            // prefix extended by each folder name.
            foreach (var subDir in Directory.GetDirectories(dir))
            {
                var subDirName = Path.GetFileName(subDir);
                AddFiles(Path.Combine(dir, subDirName), Path.Combine(prepend, subDirName), pattern);
            }
            var files = Directory.GetFiles(dir);
            foreach (var file in files)
            {
                // For each file, check to see if we match the file
                var fileName = Path.GetFileName(file);
                var relativePath = Path.Combine(prepend, fileName);
                // The pattern is tested against each file's relative path, not against the
                // directory; for base/art/a.png the text tested is art/a.png, using the platform
                // separator.
                if (pattern.IsMatch(relativePath))
                {
                    AddFile(Path.Combine(dir, fileName), relativePath);
                }
            }
        }
    }

    public class FileInformation
    {
        public long BytesReceived
        {
            get;
            set;
        }
        public long BytesTotal
        {
            get;
            set;
        }
    }
    public class StageInformation
    {
        public Dictionary<string, FileInformation> Files
        {
            get;
            set;
        }
    }
    public class DownloadInformation
    {
        public Dictionary<string, StageInformation> Stages
        {
            get;
            set;
        }

        public string CurrentDownloadingStage
        {
            get;
            set;
        }
        public string CurrentDownloadingFile
        {
            get;
            set;
        }
    }
}
