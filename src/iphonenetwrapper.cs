/*
 * Exposes an iPhone's file system to Total Commander through the IPlugin interface, for browsing
 * and downloading only. FindFirst turns the path into a Unix-style path and builds the whole
 * listing at once with GetFindFileInfoList. It stores an enumerator over that listing in
 * SearchResults under the search index; FindNext advances it and FindClose drops it. GetFile
 * copies a remote file to a local one in 16K chunks, reporting percent progress and honouring
 * abort. Write, rename, attribute and time operations report failure or COPY_NOTSUPPORTED, and the
 * single myPhone instance serves every call.
 */
using System;
using System.Collections.Generic;
using MosTech.TotalCommander;
using System.IO;

namespace TotalCommander.Plugin.iPhoneNet
{
    public class iPhoneNetWrapper: IPlugin
    {
        /// <summary>
        /// Holds one open listing per search index from FindFirst until FindClose; FindFirst uses
        /// Add, so reusing an index that is still open throws ArgumentException.
        /// </summary>
        Dictionary<int, IEnumerator<FindFileInfo>> SearchResults = new Dictionary<int, IEnumerator<FindFileInfo>>();
        Manzana.iPhone myPhone = new Manzana.iPhone();

        private readonly string csPluginName = "iPhone";

        /// <summary>
        /// Returning null marks the end of a listing; an index that was never opened, or is already
        /// closed, throws KeyNotFoundException from the dictionary indexer.
        /// </summary>
        private FindFileInfo GetNextFile(int searchIndex)
        {
            if (SearchResults[searchIndex].MoveNext())
            {
                return SearchResults[searchIndex].Current;
            }
            return null;
        }

        private List<FindFileInfo> GetFindFileInfoList(string unixPath)
        {
            List<FindFileInfo> retVal = new List<FindFileInfo>();
            // When the device is not connected the listing is empty, so FindFirst returns null
            // straight away.
            if (myPhone.IsConnected)
            {
                // Treats a three-character path whose second character is a colon, such as "C:/",
                // as the top level and lists fixed virtual folders instead of asking the device.
                if (unixPath.Length == 3)
                {
                    if (unixPath[1] == ':')
                    {
                        retVal.Add(new FindFileInfo(".", FileAttributes.Directory, 0, DateTime.Now));
                        retVal.Add(new FindFileInfo("Root", FileAttributes.Directory, 0, DateTime.Now));
                        retVal.Add(new FindFileInfo("Mobile", FileAttributes.Directory, 0, DateTime.Now));
                        return retVal;
                    }
                }
                // Every entry gets DateTime.Now as its time because no timestamp is read from the
                // device; iSize and myFileType are overwritten by each detail lookup.
                string[] result = myPhone.GetFiles(unixPath);
                int iSize = 0;
                Manzana.iPhone.FileTypes myFileType = Manzana.iPhone.FileTypes.NOT_FOUND;
                foreach (string currentFile in result)
                {
                    // "." and ".." are listed as directories without a detail lookup.
                    if (!currentFile.Equals(".") && !currentFile.Equals(".."))
                    {
                        // For example unixPath "/Media" and entry "DCIM" give "/Media/DCIM".
                        string currentPath = unixPath + "/" + currentFile;
                        myPhone.GetFileInfoDetails(currentPath, out iSize, out myFileType);
                        retVal.Add(new FindFileInfo(currentFile, ConvertFileType(myFileType), iSize, DateTime.Now));
                    }
                    else
                    {
                        retVal.Add(new FindFileInfo(currentFile, FileAttributes.Directory, 0, DateTime.Now));
                    }
                }
            }
            return retVal;
        }

        /// <summary>
        /// Only DATA and DIRECTORY map to distinct attributes; every other type, LINK and NOT_FOUND
        /// included, stays Normal.
        /// </summary>
        private FileAttributes ConvertFileType(Manzana.iPhone.FileTypes fileType)
        {
            FileAttributes retVal = FileAttributes.Normal;
            switch (fileType)
            {
                case Manzana.iPhone.FileTypes.DATA:
                    retVal = FileAttributes.Normal;
                    break;
                case Manzana.iPhone.FileTypes.DIRECTORY:
                    retVal = FileAttributes.Directory;
                    break;
                case Manzana.iPhone.FileTypes.DISPATCH_FILE:
                    break;
                case Manzana.iPhone.FileTypes.INVALID:
                    break;
                case Manzana.iPhone.FileTypes.LINK:
                    break;
                case Manzana.iPhone.FileTypes.MODULE:
                    break;
                case Manzana.iPhone.FileTypes.NOT_FOUND:
                    break;
                case Manzana.iPhone.FileTypes.UNIXEXEC:
                    break;
            }
            return retVal;
        }

        /// <summary>
        /// For example "\iPhone\Media\a.jpg" becomes "/iPhone/Media/a.jpg", and removing the first
        /// 7 characters (name length 6 plus the slash) leaves "/Media/a.jpg".
        /// </summary>
        private string ConvertPath2IPhoneUnix(string path)
        {
            string newPath = path.Replace("\\", "/");
            if (newPath.StartsWith("/" + csPluginName)) {
                newPath = newPath.Substring(this.csPluginName.Length + 1);
            }
            return newPath;
        }

        #region IPlugin Members
        /// <summary>
        /// No configuration is offered, and directory creation, deletion and the other write
        /// operations below all report failure.
        /// </summary>
        public bool ConfigurePlugin()
        {
            return false;
        }

        public bool CreateDirectory(string dir)
        {
            return false;
        }

        public bool DeleteFile(string fileName)
        {
            return false;
        }

        /// <summary>
        /// Returns EXEC_YOURSELF only for the "open" verb on a path that exists on a connected
        /// device; any other verb, or no connection, gives EXEC_ERROR.
        /// </summary>
        public ExecOpResult ExecuteFile(ref string remoteName, string verbs)
        {
            if (myPhone.IsConnected)
            {
                if (verbs == "open")
                {
                    if (myPhone.Exists(ConvertPath2IPhoneUnix(remoteName)))
                        return ExecOpResult.EXEC_YOURSELF;
                    else
                        return ExecOpResult.FILE_NOTFOUND;
                }
            }
            return ExecOpResult.EXEC_ERROR;
        }

        /// <summary>
        /// Removing an index that is not open does nothing; the result is always 0.
        /// </summary>
        public int FindClose(int searchIndex)
        {
            //Chiudo il dizionario contenente la ricerca precedente
            SearchResults.Remove(searchIndex);
            return 0;
        }

        public FindFileInfo FindFirst(int searchIndex, string path)
        {
            // The full listing is fetched here before the first entry is returned, so later
            // FindNext calls never touch the device.
            SearchResults.Add(searchIndex, GetFindFileInfoList(ConvertPath2IPhoneUnix(path)).GetEnumerator());
            return GetNextFile(searchIndex);
        }

        public FindFileInfo FindNext(int searchIndex)
        {
            return GetNextFile(searchIndex);
        }

        public CopyOpResult GetFile(string remoteName, string localName, CopyFlags copyFlags)
        {
            if (myPhone.IsConnected)
            {
                string remoteNameUnix = ConvertPath2IPhoneUnix(remoteName);
                if (myPhone.Exists(remoteNameUnix))
                {
                    // An existing local file is kept unless the OVERWRITE flag is set.
                    if (File.Exists(localName) && ((copyFlags & CopyFlags.OVERWRITE) != CopyFlags.OVERWRITE))
                        return CopyOpResult.FILE_EXISTS;
                    // The progress callback returns true when the user aborts; an abort here
                    // returns COPYABORT before any local file is created.
                    bool abort = MtcManager.ProgressProc(remoteName, localName, 0);
                    if (!abort)
                    {
                        // Exceptions from opening, copying or deleting map to result codes: both
                        // not-found kinds give FILE_NOTFOUND and anything else gives COPY_ERROR,
                        // so the general catch must stay last.
                        try
                        {
                            byte[] readBuffer = new byte[1024 * 16]; // 16K
                            int bytesRead;
                            int totalBytesRead = 0;
                            using (Stream sourceFile = Manzana.iPhoneFile.OpenRead(myPhone, remoteNameUnix))
                            {
                                using (Stream destinationFile = File.Create(localName))
                                {
                                    // Read runs before the abort test, so the chunk read right
                                    // after an abort is dropped without being written.
                                    while ((bytesRead = sourceFile.Read(readBuffer, 0, readBuffer.Length)) > 0 && !abort)
                                    {
                                        totalBytesRead += bytesRead;
                                        // Percent is computed in long to avoid int overflow; for
                                        // example 16384 of 65536 bytes gives 1638400 / 65536 = 25.
                                        abort = MtcManager.ProgressProc(remoteName, localName, (int)(((long)totalBytesRead * 100) / sourceFile.Length));
                                        if (!abort)
                                        {
                                            destinationFile.Write(readBuffer, 0, bytesRead);
                                        }
                                    }
                                }
                            }
                            // Deletes the partial copy only after the using blocks have closed
                            // both streams.
                            if (abort)
                            {
                                File.Delete(localName);
                                return CopyOpResult.COPYABORT;
                            }
                            return CopyOpResult.OK;
                        }
                        catch (NotSupportedException)
                        {
                            return CopyOpResult.COPY_NOTSUPPORTED;
                        }
                        catch (FileNotFoundException)
                        {
                            return CopyOpResult.FILE_NOTFOUND;
                        }
                        catch (DirectoryNotFoundException)
                        {
                            return CopyOpResult.FILE_NOTFOUND;
                        }
                        catch (Exception)
                        {
                            return CopyOpResult.COPY_ERROR;
                        }
                    }
                    return CopyOpResult.COPYABORT;
                }
            }
            // A disconnected device and a missing remote file are both reported as FILE_NOTFOUND.
            return CopyOpResult.FILE_NOTFOUND;
        }

        public string PluginName()
        {
            return csPluginName;
        }

        /// <summary>
        /// Uploading to the device is not supported.
        /// </summary>
        public CopyOpResult PutFile(string localName, string remoteName, CopyFlags copyFlags)
        {
            return CopyOpResult.COPY_NOTSUPPORTED;
        }

        public bool RemoveDirectory(string dirName)
        {
            return false;
        }

        public CopyOpResult RenameMoveFile(string oldName, string newName, bool move, bool overWrite)
        {
            return CopyOpResult.COPY_NOTSUPPORTED;
        }

        public bool SetAttributes(string remoteName, FileAttributes attr)
        {
            return false;
        }

        public bool SetTime(string remoteName, DateTime creationTime, DateTime lastAccessTime, DateTime lastWriteTime)
        {
            return false;
        }

        /// <summary>
        /// Status notifications are ignored.
        /// </summary>
        public void StatusInfo(string remoteDir, Status infoStatus, StatusOp infoOperation)
        {
        }
        #endregion
    }
}
