/*
 * Static helpers for folder work on disk: recursive delete, create-or-delete, recursive copy, and
 * opening a file with its associated program. DelDir and CopyDir recurse into subfolders by
 * calling themselves, and CreDir hands over to DelDir when asked to clear an existing folder.
 * DelDir, CopyDir and OpenFile report failure by returning false instead of throwing, while CreDir
 * passes exceptions on to its caller.
 */
using System;
using System.IO;
using System.Diagnostics;

namespace FennoLix.FileIo
{
    public class DirTool
    {
        /// <summary>
        /// Deletes a folder bottom-up. Files are made writable and removed one at a time,
        /// subfolders go through a recursive call, and then the emptied folder itself is removed.
        /// </summary>
        public static Boolean DelDir(string url)
        {
            try
            {
                DirectoryInfo dirInfo = new DirectoryInfo(url);
                dirInfo.Attributes = FileAttributes.Normal & FileAttributes.Directory;  //去除文件夹的只读属性
                System.IO.File.SetAttributes(url, System.IO.FileAttributes.Normal); //去除文件的只读属性
                //判断文件夹是否还存在
                if (Directory.Exists(url))
                {
                    // GetFileSystemEntries returns both files and folders, so File.Exists decides
                    // which branch each entry takes.
                    foreach (string f in Directory.GetFileSystemEntries(url))
                    {
                        if (File.Exists(f))
                        {
                            //如果有子文件删除文件
                            File.SetAttributes(f, FileAttributes.Normal);
                            File.Delete(f);
                            // Each deleted file's path is echoed to the console.
                            Console.WriteLine(f);
                        }
                        else
                        {
                            //循环递归删除子文件夹
                            DelDir(f);
                        }
                    }
                    //删除空文件夹
                    Directory.Delete(url);
                }
                // A subfolder that fails to delete leaves this folder non-empty, so the final
                // Directory.Delete throws and the caller gets false.
                return true;
            }
            catch (Exception ex) // 异常处理
            {
                return false;
            }
        }
        /// <summary>
        /// When the folder is missing it is created. When it exists and deleteIfExists is true it is
        /// deleted.
        /// Exceptions are rethrown to the caller.
        /// </summary>
        public static Boolean CreDir(string url, Boolean deleteIfExists)
        {
            try
            {
                // If the folder exists and deleteIfExists is false, nothing changes and true is
                // returned. When it is deleted, DelDir's result is passed back, so false means the
                // removal failed.
                if (Directory.Exists(url))
                {
                    if (deleteIfExists)
                    {
                        //存在 删除文件夹
                        return DelDir(url);
                    }
                }
                else
                {
                    //建立文件夹
                    Directory.CreateDirectory(url);
                }
                return true;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        /// <summary>
        /// Copies srcPath's whole tree into destPath, creating destPath and any subfolders as
        /// needed and overwriting files with the same name. Returns false when srcPath is missing,
        /// when any nested copy fails, or on any exception; files already copied by then stay in
        /// place.
        /// </summary>
        public static Boolean CopyDir(String srcPath, String destPath)
        {
            try
            {
                if (!Directory.Exists(srcPath))
                {
                    return false;
                }
                if (!Directory.Exists(destPath))
                {
                    Directory.CreateDirectory(destPath);
                }

                DirectoryInfo dir = new DirectoryInfo(srcPath);
                FileSystemInfo[] fileSystem = dir.GetFileSystemInfos();

                foreach (var fileSys in fileSystem)
                {
                    if (fileSys is DirectoryInfo)
                    {
                        if (!Directory.Exists(destPath + "\\" + fileSys.Name))
                        {
                            Directory.CreateDirectory(destPath + "\\" + fileSys.Name);
                        }
                        if (!CopyDir(fileSys.FullName, destPath + "\\" + fileSys.Name))
                        {
                            return false;
                        }
                    }
                    else
                    {
                        File.Copy(fileSys.FullName, destPath + "\\" + fileSys.Name, true);
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                return false;
            }
        }
        public static Boolean OpenFile(string FilePath)
        {
            Boolean opened = false;
            try
            {
                ProcessStartInfo psi = new ProcessStartInfo();
                // With UseShellExecute, Windows opens the file with the program registered for its
                // type. False is returned when the file does not exist or the start throws.
                psi.UseShellExecute = true;
                if (File.Exists(FilePath))
                {
                    psi.FileName = FilePath;                    //设定需要启动的文件
                    Process.Start(psi);                         //启动外部程序 
                    opened = true;
                }
            }
            catch (Exception ex) // 异常处理
            {
                opened = false;
            }
            return opened;
        }
    }
}
