/*
 * Checks UpdateTool against the base directory that TestEnv prepares: backupData followed by
 * synchronousData must bring back a user file deleted from data and leave no backup folder, and
 * UpdateFile must move what is in UpdateTemp into Update and remove UpdateTemp. Each test then
 * runs the same step a second time, with nothing pending, and checks that the earlier result is
 * still there.
 */
using FennoLix.Update;
using System.IO;
using Xunit;

public class UpdateToolTests
{
    public UpdateToolTests()
    {
        // Init has an empty body; calling it runs TestEnv's static constructor first, so BaseDir
        // ends with a separator and ukey.pfx exists before UpdateTool runs.
        TestEnv.Init();
    }

    [Fact]
    public void BackupThenSynchronousBringsDataBack()
    {
        string data = Path.Combine(TestEnv.BaseDir, "data");
        Directory.CreateDirectory(Path.Combine(data, "sub"));
        File.WriteAllText(Path.Combine(data, "sub", "user.txt"), "kept");

        UpdateTool.backupData();
        File.Delete(Path.Combine(data, "sub", "user.txt"));
        UpdateTool.synchronousData();

        Assert.Equal("kept", File.ReadAllText(Path.Combine(data, "sub", "user.txt")));
        Assert.False(Directory.Exists(Path.Combine(TestEnv.BaseDir, "backup")));
        // At this point the backup folder is gone, so a second call must leave the restored file
        // where it is.
        UpdateTool.synchronousData();
        Assert.True(File.Exists(Path.Combine(data, "sub", "user.txt")));
    }

    [Fact]
    public void UpdateFileMovesTheUpdatersFiles()
    {
        string temp = Path.Combine(TestEnv.BaseDir, "UpdateTemp");
        Directory.CreateDirectory(temp);
        File.WriteAllText(Path.Combine(temp, "HDUpdate.exe"), "new");

        UpdateTool.UpdateFile();

        Assert.Equal("new", File.ReadAllText(Path.Combine(TestEnv.BaseDir, "Update", "HDUpdate.exe")));
        Assert.False(Directory.Exists(temp));
        UpdateTool.UpdateFile();
        Assert.True(File.Exists(Path.Combine(TestEnv.BaseDir, "Update", "HDUpdate.exe")));
    }
}
