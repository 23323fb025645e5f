using FennoLix.FileIo;
using System;

namespace FennoLix.Update
{
    /// <summary>
    /// Folders of the program's base directory kept across an update: the updater's own files
    /// (UpdateTemp\ to Update\) and the local store (data\ to backup\ and back).
    /// </summary>
    public class UpdateTool
    {
        private static string baseDir = AppDomain.CurrentDomain.BaseDirectory;

        public static void UpdateFile()
        {
            moveDir(baseDir + "UpdateTemp", baseDir + "Update");
        }

        public static void backupData()
        {
            DirTool.CopyDir(baseDir + "data", baseDir + "backup");
        }

        public static void synchronousData()
        {
            moveDir(baseDir + "backup", baseDir + "data");
        }

        private static void moveDir(string srcPath, string destPath)
        {
            if (DirTool.CopyDir(srcPath, destPath))
            {
                DirTool.DelDir(srcPath);
            }
        }
    }
}
