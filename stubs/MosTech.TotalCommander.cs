// Stand-in for the MosTech.TotalCommander plug-in interface, through which Total Commander (the host,
// not here) loads a .NET file-system plug-in and calls it. Only the members that the plug-in and the
// example host use.
using System;
using System.IO;

namespace MosTech.TotalCommander
{
    public interface IPlugin
    {
        bool ConfigurePlugin();
        bool CreateDirectory(string dir);
        bool DeleteFile(string fileName);
        ExecOpResult ExecuteFile(ref string remoteName, string verbs);
        int FindClose(int searchIndex);
        FindFileInfo FindFirst(int searchIndex, string path);
        FindFileInfo FindNext(int searchIndex);
        CopyOpResult GetFile(string remoteName, string localName, CopyFlags copyFlags);
        string PluginName();
        CopyOpResult PutFile(string localName, string remoteName, CopyFlags copyFlags);
        bool RemoveDirectory(string dirName);
        CopyOpResult RenameMoveFile(string oldName, string newName, bool move, bool overWrite);
        bool SetAttributes(string remoteName, FileAttributes attr);
        bool SetTime(string remoteName, DateTime creationTime, DateTime lastAccessTime, DateTime lastWriteTime);
        void StatusInfo(string remoteDir, Status infoStatus, StatusOp infoOperation);
    }

    public class FindFileInfo
    {
        public FindFileInfo(string name, FileAttributes attributes, long size, DateTime time)
        {
            Name = name;
            Attributes = attributes;
            Size = size;
            Time = time;
        }

        public string Name { get; }
        public FileAttributes Attributes { get; }
        public long Size { get; }
        public DateTime Time { get; }
    }

    public enum ExecOpResult
    {
        EXEC_YOURSELF,
        FILE_NOTFOUND,
        EXEC_ERROR
    }

    public enum CopyOpResult
    {
        OK,
        FILE_EXISTS,
        FILE_NOTFOUND,
        COPYABORT,
        COPY_NOTSUPPORTED,
        COPY_ERROR
    }

    [Flags]
    public enum CopyFlags
    {
        OVERWRITE = 1
    }

    public enum Status
    {
    }

    public enum StatusOp
    {
    }

    public static class MtcManager
    {
        /// <summary>
        /// The host's progress callback (source, target, percent), true when the user cancels.
        /// </summary>
        public static Func<string, string, int, bool> ProgressCallback;

        public static bool ProgressProc(string source, string target, int percent)
        {
            return ProgressCallback != null && ProgressCallback(source, target, percent);
        }
    }
}
